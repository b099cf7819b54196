/*
 * Checks that SkinInfo1 returns a fresh array on each read, so changing one copy leaves later
 * reads unchanged.
 */
using DevExpress.UserSkins;
using Xunit;

namespace MiveZo.Tests
{
    public class SharpSkinTests
    {
        [Fact]
        public void SkinInfoNamesTheSkinAndIsNewOnEachRead()
        {
            SharpSkin skin = new SharpSkin();
            skin.SkinInfo1[0] = "changed";

            Assert.Equal(new[] { "SharpSkin", "sharpskin." }, skin.SkinInfo1);
        }
    }
}
