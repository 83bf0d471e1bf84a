/*
 * Carries update details, mostly as strings, with separate edition, content and URL values for a
 * gray release. Only cycle is numeric, and force is a string, not a bool.
 */
using System;

namespace ELLEDEX.Business.Model.Basic
{
    public class UpdateInformation
    {
        public String state { get; set; }
        public String edition { get; set; }
        public String content { get; set; }
        public String force { get; set; }
        public String url { get; set; }
        public String range { get; set; }
        public String grayReleasedUrl { get; set; }
        public int cycle { get; set; }

        public String grayReleasedEdition { get; set; }
        public String grayReleasedContent { get; set; }
    }
}
