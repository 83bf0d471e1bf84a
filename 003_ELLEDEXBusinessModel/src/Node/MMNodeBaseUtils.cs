/*
 * Converts integer pairs used as node positions and sizes to and from text, and flattens string
 * dictionaries into a pipe-separated "name=value" form and back. The writers produce either
 * labelled text ("LocationX=..,LocationY=..", "Width=..,Height=..") or a bare "x,y". StringToPoint
 * and StringToSize strip braces and the labels before splitting on the comma, so they read both
 * forms, and the Location/Size wrappers delegate to them. Every method catches exceptions, logs
 * them through Logger and returns a fixed fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MM.DAL.Entity;
using MM.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using Newtonsoft.Json;
using MM.Constant;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Business.Model.Node
{
	//放置NodeVM\LineVM相关实用工具
	public class MMNodeBaseUtils
	{
		#region 静态方法

		/// <summary>
        /// 判断坐标是否相等
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
		public static Int32 KeyValuePairCompare(KeyValuePair<int, int>? first, KeyValuePair<int, int>? second)
        {
            // Returns 0 when both are null or both hold equal Key and Value, and 1 in every other
            // case, including when only one is null; it never returns a negative value, so it only
            // tells equal from unequal and gives no ordering.
            try
            {
                // 不能为null
                if (first.HasValue && second.HasValue)
                {
                    //  Key,Value必须分别相等
                    if (first.Value.Key == second.Value.Key && first.Value.Value == second.Value.Value)
                    {
                        return 0;
                    }
                }
                else if(first == null && second == null)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.KeyValuePairCompare()", ex);
            }

            return 1;
        }

        /// <summary>
        /// pair结构位置映射成内容
        /// </summary>
        /// <param name="NodeLocation"></param>
        /// <returns></returns>
        public static string KeyValuePairToLocation(KeyValuePair<int, int> NodeLocation)
        {
            try
            {
                // 标准格式为LocationX=355,LocationY=303
                return string.Format("LocationX={0},LocationY={1}", NodeLocation.Key, NodeLocation.Value);
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.KeyValuePairToLocation()", ex);
                return "LocationX=0,LocationY=0";
            }
        }

        /// <summary>
        ///  内容映射为pair结构位置
        /// </summary>
        /// <param name="pointStr"></param>
        /// <returns></returns>
        public static KeyValuePair<int, int> LocationToKeyValuePair(string pointStr)
        {
            try
            {
                // StringToPoint catches its own parse failures and yields (0,0), which matches the
                // fallback below.
                return StringToPoint(pointStr);
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("MMNodeBaseUtils.LocationToKeyValuePair({0})", pointStr), ex);
                return new KeyValuePair<int, int>(0, 0);
            }
        }

        /// <summary>
        /// pair结构尺寸映射成内容
        /// </summary>
        /// <param name="ImageSize"></param>
        /// <returns></returns>
        public static string KeyValuePairToSize(KeyValuePair<int, int> ImageSize)
        {
            try
            {
                // 标准格式为Width=1059,Height=615
                return string.Format("Width={0},Height={1}", ImageSize.Key, ImageSize.Value);
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.KeyValuePairToSize()", ex);
                return "Width=1,Height=1";
            }
        }

        /// <summary>
        ///  内容映射为pair结构尺寸
        /// </summary>
        /// <param name="sizeStr"></param>
        /// <returns></returns>
        public static KeyValuePair<int, int> SizeToKeyValuePair(string sizeStr)
        {
            try
            {
                // StringToSize catches its own failures and returns (0,0), so a malformed size
                // string comes back as (0,0) from here rather than the (1,1) fallback below.
                return StringToSize(sizeStr);
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("MMNodeBaseUtils.SizeToKeyValuePair({0})", sizeStr), ex);
                return new KeyValuePair<int, int>(1, 1);
            }
        }

        /// <summary>
        /// 字典映射成内容
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string DictionaryToString(Dictionary<string, string> dic)
        {
            if (dic == null)
            {
                // A null dictionary becomes an empty string, the same text an empty dictionary
                // produces.
                return "";
            }

            string result = "";
            try
            {
                foreach (string item in dic.Keys)
                {
                    // Entries with null values are dropped, so they do not reappear after
                    // StringToDictionary. Each kept entry is followed by '|', leaving a trailing
                    // separator, e.g. {a:"1", b:"2"} gives "a=1|b=2|".
                    if (dic[item] != null)
                    {
                        // 标准格式为"Name1=值1|Name2=值2"
                        result = result + item + "=" + dic[item] + "|";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.DictionaryToString()", ex);
                result = "";
            }

            return result;
        }

        /// <summary>
        ///  内容映射为字典
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Dictionary<string, string> StringToDictionary(string value)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            try
            {
                if (string.IsNullOrEmpty(value) == false)
                {
                    // 标准格式为"Name1=值1|Name2=值2"
                    foreach (string subValue in value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] nameValuePair = subValue.Split(new char[] { '=' });
                        // A piece with no '=' is skipped, while "a=" is kept with an empty value.
                        // Only the first two parts are used, so "a=b=c" gives key "a" and value
                        // "b".
                        if (nameValuePair.Length > 1)
                        {
                            // Add throws on a repeated name; the catch then discards every entry
                            // parsed so far and an empty dictionary is returned.
                            dic.Add(nameValuePair[0], nameValuePair[1]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.StringToDictionary()", ex);
                dic = new Dictionary<string, string>();
            }

            return dic;
        }

        /// <summary>
        ///  字符串映射为节点的尺寸
        /// </summary>
        /// <param name="sizeStr"></param>
        /// <returns></returns>
        public static KeyValuePair<int, int> StringToSize(String sizeStr)
        {
            // 标准格式为{Width=1059.51999999992,Height=615.6}
            int x = 0; int y = 0;
            try
            {
                // Removing the labels lets this read both KeyValuePairToSize output and the bare
                // "w,h" from SizeToString. A null string throws here, is logged, and yields (0,0).
                sizeStr = sizeStr.Replace("{", "").Replace("}", "").Replace("Width=", "").Replace("Height=", "");
                string[] nodeSize = System.Text.RegularExpressions.Regex.Split(sizeStr, ",");
                if (nodeSize.Length == 2)
                {
                    x = (int)Convert.ToDouble(nodeSize[0]);
                    y = (int)Convert.ToDouble(nodeSize[1]);
                }
            }
            catch (Exception ex)
            {
                // When the failure happens during number parsing, sizeStr has already been
                // stripped, so the log shows the cleaned text rather than the input.
                Logger.LogException(string.Format("MMNodeBaseUtils.StringToSize({0})", sizeStr), ex);
                x = 0; y = 0;
            }

            return new KeyValuePair<int, int>(x, y);
        }

        /// <summary>
        ///  节点的尺寸映射为字符串
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static String SizeToString(KeyValuePair<int, int> size)
        {
            try
            {
                // Writes the bare "w,h" form without labels, which StringToSize reads back
                // unchanged.
                return (size.Key).ToString() + "," + (size.Value).ToString();
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.SizeToString()", ex);
                return "0,0";
            }
        }

        /// <summary>
        ///  字符串映射为节点的位置
        /// </summary>
        /// <param name="pointStr"></param>
        /// <returns></returns>
        public static KeyValuePair<int, int> StringToPoint(string pointStr)
        {
            // 标准格式为{LocationX=0,LocationY=0}
            int x = 0; int y = 0;
            try
            {
                // Same stripping as in StringToSize, here removing "LocationX=" and "LocationY=",
                // so both KeyValuePairToLocation output and the bare "x,y" of PointToString parse.
                pointStr = pointStr.Replace("{", "").Replace("}", "").Replace("LocationX=", "").Replace("LocationY=", "");
                string[] nodeLocation = System.Text.RegularExpressions.Regex.Split(pointStr, ",");
                if (nodeLocation.Length == 2)
                {
                    // Fractions are truncated toward zero, e.g. "-3.7" becomes -3; a string that
                    // does not split into exactly two parts returns (0,0) silently.
                    x = (int)Convert.ToDouble(nodeLocation[0]);
                    y = (int)Convert.ToDouble(nodeLocation[1]);
                }
            }
            catch (Exception ex)
            {
                // As with sizes, the logged pointStr is already stripped if parsing failed after
                // the Replace calls.
                Logger.LogException(string.Format("MMNodeBaseUtils.StringToPoint({0})", pointStr), ex);
                x = 0; y = 0;
            }

            return new KeyValuePair<int, int>(x, y);
        }

        /// <summary>
        ///  节点的位置映射为字符串
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public static String PointToString(KeyValuePair<int, int> location)
        {
            try
            {
                // Writes the bare "x,y" form, which StringToPoint reads back since its label
                // removal finds nothing to strip.
                return (location.Key).ToString() + "," + (location.Value).ToString();
            }
            catch (Exception ex)
            {
                Logger.LogException("MMNodeBaseUtils.PointToString()", ex);
                return "0,0";
            }
        }
		#endregion
	}
}
