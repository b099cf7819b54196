/*
 * Updater contract: fetch update list (version passed by ref), download with progress, abort.
 */
using MiveZo.Data;

namespace MiveZo.Core.Contract
{
    public interface IUpdate
    {
        Product[] GetUpdateList(string productId, ref string version);
        void Download(Product product, bool resume, ProcessHandler callBack); 
        void Abort();
    }
}
