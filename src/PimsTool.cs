/*
 * Aliases Point and Rectangle to System.Drawing, and declares a print record struct and a
 * bool-returning local-path delegate.
 */
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace NorreNex
{
    internal struct PrintInfo
    {
        public string strPdfName;
        public string strFrameName;
        public string strFilePath;
    };
    public delegate bool GetLocalFilePath(string strProjectName, ref string strLocalPath);


}
