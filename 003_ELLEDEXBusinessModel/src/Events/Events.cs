using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Infrastructure;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Events
{
    /// <summary>
    /// 发送账号信息
    /// </summary>
    public class SendUserInformation : CompositePresentationEvent<UserInformation> { }

    /// <summary>
    /// 登录成功通知
    /// </summary>
    public class LoginNotify : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 切换账号通知
    /// </summary>
    public class AccountSwitchedNotify : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 自动同步
    /// </summary>
    public class AutoSyncNotify : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 地图名称改变
    /// </summary>
    public class MapNameChangedEvent : CompositePresentationEvent<MapModel> { }

    /// <summary>
    /// 上传文件
    /// </summary>
    public class UploadFileEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 正在上传文件
    /// </summary>
    public class UploadingFileStatusEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 上传文件成功
    /// </summary>
    public class UploadFileSuccessStatusEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 上传文件失败
    /// </summary>
    public class UploadFileErrorStatusEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 正在与云端文件数据同步
    /// </summary>
    public class DataSyncingFileStatusEvent : CompositePresentationEvent<int> { }

    /// <summary>
    /// 与云端文件数据同步成功
    /// </summary>
    public class DataSyncSuccessStatusEvent : CompositePresentationEvent<int> { }

    /// <summary>
    /// 数据同步
    /// </summary>
    public class DataSyncStatusEvent : CompositePresentationEvent<List<MapModel>> { }

    /// <summary>
    /// 数据与云端文件数据同步失败
    /// </summary>
    public class DataSyncFailedStatusEvent : CompositePresentationEvent<int> { }

    /// <summary>
    /// 切换精简公式模式，通知所有MindMap更新
    /// </summary>
    public class FormulaModeChangeEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 图片上传状态
    /// </summary>
    public class ImageUploadingStatusEvent:CompositePresentationEvent<Dictionary<string,int>>{ }

    /// <summary>
    /// 图片上传成功
    /// </summary>
    public class ImageUploadSuccessStatusEvent : CompositePresentationEvent<Dictionary<string, int>> { }

    /// <summary>
    /// 图片上传失败
    /// </summary>
    public class ImageUploadErrorStatusEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 导出文件
    /// </summary>
    public class ExportingFileEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 导出文件成功
    /// </summary>
    public class ExportFileSuccessEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 导出文件失败
    /// </summary>
    public class ExportFileErrorEvent : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 刷新云端文件列表
    /// </summary>
    public class RefreshCloudFileList : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 刷新云端回收列表
    /// </summary>
    public class RefreshCloudRecycleList : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 刷新本地与回收列表
    /// </summary>
    public class RefreshLocalAndRecycleList : CompositePresentationEvent<bool> { }

    /// <summary>
    /// 刷新本地回收列表
    /// </summary>
    public class RefreshLocalRecycleList : CompositePresentationEvent<bool> { }

    //文件上传成功刷新云端列表。将上传列表替换为文件列表
    public class FileUploadSuccessEvent : CompositePresentationEvent<bool> { }
}
