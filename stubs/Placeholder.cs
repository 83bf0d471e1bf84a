namespace PList { }
