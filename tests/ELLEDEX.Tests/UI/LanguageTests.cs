using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using ELLEDEX.Business.Repository;
using ELLEDEX.UI.Commons;
using ELLEDEX.UI.Commons.Converter;
using MM.Constant.Enums;
using Xunit;

namespace ELLEDEX.Tests.UI
{
    public class LanguageTests
    {
        [Fact]
        public void KeyGivesItsStringAndAMissingOneItsFallback()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
                Assert.Equal("zh", LanguageHelper.GetCurrentLanguageType());
                Assert.Equal("中心主题", LanguageHelper.GetValue("CenterNode"));
                Assert.Equal("", LanguageHelper.GetValue("NoSuchKey"));

                // a language without strings falls back to English
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Assert.Equal("fr", LanguageHelper.GetCurrentLanguageType());
                Assert.Equal("Central Topic", LanguageHelper.GetValue("CenterNode"));
                Assert.Equal("pt", LanguageHelper.GetLanguage("pt-BR"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                LanguageHelper.GetCurrentLanguageType();
            }
        }

        [Fact]
        public void RepositoryNamesANewMapFromTheLanguageStrings()
        {
            Environment.SetEnvironmentVariable("ELLEDEX_HOME", Path.Combine(Path.GetTempPath(), "elledex-lang-" + Guid.NewGuid()));
            var map = new GuestMapRepository(DatabaseType.Guest).CreateNewMapModel(0, PageLayoutType.Default, MMLineType.Default, MMMapType.MMap);
            // 005's copy caches the language of the first call, so either shipped string may come
            Assert.Contains(map.Name, new[] { "New Map", "新建导图" });
        }

        private enum Shape
        {
            [Description("Round shape")] Circle,
            [Description("")] Square,
            Line,
        }

        [Fact]
        public void EnumIsShownByItsDescription()
        {
            var converter = new EnumDescriptionTypeConverter(typeof(Shape));
            Assert.Equal("Round shape", converter.ConvertTo(Shape.Circle, typeof(string)));
            Assert.Equal("Square", converter.ConvertTo(Shape.Square, typeof(string)));
            Assert.Equal("Line", converter.ConvertTo(Shape.Line, typeof(string)));
            Assert.Equal("", converter.ConvertTo(null, typeof(string)));
        }
    }
}
