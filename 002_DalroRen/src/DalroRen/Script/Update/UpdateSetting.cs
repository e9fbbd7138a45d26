/*
 * Holds the update server locations used by UpdateBoot: a base root set in the constructor and
 * changeable through BackupResServerRoot, plus file names joined onto it.
 */
using UnityEngine;



namespace DalroRen.Script.Update
{
    //服务器地址设置
    public class UpdateSetting : Singleton<UpdateSetting>
    {
        private string _backupResServerRoot;
        /// <summary>
        /// 更多资源地址
        /// </summary>
        public string BackupResServerRoot
        {
            get
            {
                return _backupResServerRoot;
            }
            set
            {
                _backupResServerRoot = value;
            }
        }

        public readonly string VersionFileName;//版本号文件

        public readonly string AuditVersionFileName;

        /// <summary>
        /// 审核服务器版本信息
        /// </summary>
        public readonly string AuditVersionFileUrl;

        /// <summary>
        /// The constructor does not set this, and UpdateBoot opens it from the confirm dialog.
        /// </summary>
        public string DownLoadUrl;


        /// <summary>
        /// 备用服务器做为资源补丁服务器
        /// </summary>
        /// <value></value>
        public string VersionCodeUrl
        {
            // Both derived URLs read the root on each access, so changing BackupResServerRoot
            // changes them too. For a root R, the result is R, a slash, then the version file
            // name.
            get
            {
                return BackupResServerRoot + "/" + VersionFileName;
            }
        }
        /// <summary>
        /// AB 包的MD5 列表文件
        /// </summary>
        public string MD5Url
        {
            get
            {
                // The MD5 list is the platform manifest bundle, named after the platform folder in
                // the same way ABManager names the local manifest.
                return BackupResServerRoot + "/" + ResPathTool.Instance.GetPlatformResFolderName(Application.platform);
            }
        }
        
        public UpdateSetting()
        {
            _backupResServerRoot = ResPathTool.Instance.ServerFilePath("https://oss.update-host.example/ttcg_app/update");
            VersionFileName = "a33439245b768993ec98b468472508d0.u3d";
            //审核信息
            AuditVersionFileName = "version.json";
            AuditVersionFileUrl = "https://oss.update-host.example/ttcg_app/update/config" + ResPathTool.Instance.GetPlatformResSubPath(Application.platform) + "/" + AuditVersionFileName;
        }
    }
}
