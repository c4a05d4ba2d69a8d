/*
 * Declares the contract for browsing a physical store server. It lists drivers and folders through
 * a BPMConnection, and joins a path with a driver display name or a parent folder to form new
 * paths.
 */
using System.Security;
# region 导入的名字空间


using BPM;
using System.Runtime.CompilerServices;


    
    #endregion


namespace BPM.Client 
{
    #region 接口定义

    //========================================================
    /// <summary>
    /// 物理存储服务器接口定义
    /// </summary>
    /// <remarks>
    /// 定义访问物理存储服务器的接口
    /// </remarks>
    public interface IFileStoreServer
    {
        string CombineDriver(string path, string driverDisplayName);
        string CombineParentFolder(string path, string parentFolder);
        BPMObjectNameCollection GetDrivers(BPMConnection cn);
        BPMObjectNameCollection GetFolders(BPMConnection cn, string path);
    }

    #endregion

}
