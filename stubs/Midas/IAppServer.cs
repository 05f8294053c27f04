// Stand-in for the IAppServer interface of midas.dll's type library (Delphi's DataSnap), which no
// package registry serves; it holds only the members that AppServerProxy implements.
namespace Midas
{
    /// <summary>
    /// The Midas calls that a DataSnap client makes on its application server; AppServerProxy
    /// implements them so the client can reach the WCF service through COM.
    /// </summary>
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount,
            ref object OwnerData);

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText,
            ref object Params, ref object OwnerData);

        object AS_DataRequest(string ProviderName, object Data);

        object AS_GetProviderNames();

        object AS_GetParams(string ProviderName, ref object OwnerData);

        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
