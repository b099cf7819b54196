/*
 * Supplies a fixed two-string name pair through a read-only property.
 */
namespace DevExpress.UserSkins
{
	public class SharpSkin
	{
		public SharpSkin()
		{
			
		}

		public string[] SkinInfo1
		{
			// Each get builds a new array, so edits never reach later reads.
			get { return new string[] {"SharpSkin", "sharpskin."}; }
		}
	}
}
