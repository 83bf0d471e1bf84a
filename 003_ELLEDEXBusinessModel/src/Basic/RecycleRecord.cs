/*
 * Builds recycle-bin entries from mind-map models and compares lists of them. A single model gives
 * its own identifier and name, and its file type picks the record type. A list of several models
 * becomes one entry named after the first model and the count. CompairRecordList compares two
 * lists by identifier only.
 */
using ELLEDEX.Business.Model.Map;
using MM.Constant.Enums;
using System;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 回收站数据对象
    /// </summary>
    public class RecycleRecord
    {
        /// <summary>
        /// uuid
        /// </summary>
        public string identifier { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public RecycleRecordType type { get; set; }

        /// <summary>
        /// 被删除的文件ID们
        /// </summary>
        public List<string> deleteFileIDs { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public RecycleRecord()
        {
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public RecycleRecord(MapModel source)
        {
            InitWithMapModel(source);
        }

        /// <summary>
        /// 用思维导图对象初始化
        /// </summary>
        private void InitWithMapModel(MapModel source)
        {
            // LocalFile maps to File and Normal to FileFolder; any other file type leaves type at
            // its default value.
            identifier = source.Identifier;
            //文件
            if (source.FileType == MMMapType.LocalFile)
            {
                type = RecycleRecordType.File;
            }
            //文件夹
            else if (source.FileType == MMMapType.Normal)
            {
                type = RecycleRecordType.FileFolder;
            }
            name = source.Name;
        }

        public RecycleRecord(List<MapModel> source)
        {
            // A null or empty list leaves every property unset, including deleteFileIDs, which
            // none of these constructors assigns.
            if (source != null)
            {
                if (source.Count > 0)
                {
                    if (source.Count == 1)//批量删除文件如果是一个文件的话就是
                    {
                        InitWithMapModel(source[0]);
                    }
                    else
                    {
                        // Several models yield one entry with the first model's identifier, typed
                        // File whatever the models' own types; three models starting with one
                        // named "A" produce the name "A等3个文件".
                        identifier = source[0].Identifier;
                        type = RecycleRecordType.File;
                        name = string.Format("{0}等{1}个文件", source[0].Name, source.Count);
                    }
                }
            }
        }

        /// <summary>
        /// 判断两个数组是否相同
        /// </summary>
        public static bool CompairRecordList(List<RecycleRecord> list1, List<RecycleRecord> list2)
        {
            // A null list on either side, or a difference in counts, means not equal.
            if (list1 == null || list2 == null || list1.Count != list2.Count)
            {
                return false;
            }
            //判断数组list1的元素有没有全部在数组list2里面出现
            foreach (var item in list1)
            {
                // Each item of list1 only has to appear somewhere in list2, so duplicates can
                // pass: [a,a] against [a,b] returns true. An item with a null identifier throws
                // when Equals is called on it.
                bool found = false;
                foreach (var m in list2)
                {
                    if (item.identifier.Equals(m.identifier))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
