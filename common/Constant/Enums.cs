namespace MM.Constant.Enums
{
    public enum MMMapType { MMap, Normal, SlideMap, LocalFile }

    public enum ModifyPriority { Normal, NoModified, ModifiedGeneralInfo, NodeModified, MapModified, CLOUD }

    public enum PageLayoutType { Default }

    public enum MMLineType { Default }

    public enum MMNodeType { Default, Root, Topic, Branch, Summary, Image, ContentImageNode, PictureSimple }

    public enum MMTextAlignment { Left, Center, Right }

    public enum LineCapType { None, OpenArrow }

    public enum RecycleRecordType { File, FileFolder }

    public enum CurrentVaildPasteType { None, Unit }

    public enum EditMenuType { Copy, Cut, Paste, Delete }

    public enum IconVisualKindEnum { Icon }

    public enum CustomFontStyle { Normal, Bold, Italic, BoldItalic }

    public enum ClientType { Auto, Manual }

    public enum DownloadChannel { Official }

    public enum FileSortType { ModifyTime, CreateTime, Name }
    public enum DatabaseType { Local, Guest, DataBase, File, SQLite, LocalFileSqlite, MMPackageDB, PostgreSQL, Recycle, EDS }
    public enum ImageImportQuality { High, Medium, Low }
    public enum MMItemType { Map, Outline }
}
