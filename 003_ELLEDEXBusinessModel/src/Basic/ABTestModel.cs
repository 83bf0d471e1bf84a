/*
 * Holds an A/B test configuration read and written through Newtonsoft.Json, where the JsonProperty
 * names, not the C# property names, set the JSON keys.
 */
using MM.Constant.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ELLEDEX.Business.Model.Basic
{
    public class ABTestModel
    {
        [JsonProperty("version_code")]
        public string VersionCode { get; set; }

        [JsonProperty("close")]
        public bool Close { get; set; }

        /// <summary>
        /// Each list entry maps string keys to a TestModel, so one entry can carry several named
        /// cases.
        /// </summary>
        [JsonProperty("test_cases")]
        public List<Dictionary<string, TestModel>> TestCases { get; set; }
    }

    public class TestModel
    {
        [JsonProperty("ab_version_code")]
        public string ABVersionCode { get; set; }

        [JsonProperty("isOpen")]
        public bool IsOpen { get; set; }

        [JsonProperty("defaultRole")]
        public string DefaultRole { get; set; }

        [JsonProperty("ab_config")]
        public List<Dictionary<string, double>> ABConfig { get; set; }
    }
}
