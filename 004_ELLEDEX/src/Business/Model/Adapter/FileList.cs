/*
 * Holds a name and identifier pair for one file entry; the parameterless constructor leaves both
 * null, the other sets both.
 */
namespace ELLEDEX.Business.Model.Adapter
{
    /// <summary>
    /// 存放文件列表内容项(对应后台返回的tfiles列表项)
    /// </summary>
    public class FileList
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 唯一标识符（文件的唯一标识, 目前存储的为mMap的id
        /// </summary>
        public string identifier { get; set; }

        public FileList() { }

        public FileList(string _name, string _identifier)
        {
            this.name = _name;
            this.identifier = _identifier;
        }
    }
}
