/*
 * Plain data holders for per-drawing operation results and for the frames and tags read from a
 * drawing. OperationResult collects, for one file, the frames with bad tags and the failed file
 * operations. Its lists are created in the constructor and exposed through getter-only properties,
 * so callers add items rather than assign new lists. A null or empty StatusMsg means success.
 */
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace NorreNex.PimsOperation
{
    /// <summary>
    /// 单张图纸的操作结果；StatusMsg为空表示成功
    /// </summary>
    public class OperationResult
    {
        public OperationResult(string fileName)
        {
            FileName = fileName;
            ErrFrames = new List<ErrorFrame>();
            FailOperations = new List<FailOperation>();
        }

        public string FileName { get; }
        public string StatusMsg { get; set; }
        public IList<ErrorFrame> ErrFrames { get; }
        public IList<FailOperation> FailOperations { get; }
    }

    /// <summary>
    /// 图纸中的一个图框
    /// </summary>
    public class FrameModel
    {
        public FrameModel()
        {
            Tags = new List<TagModel>();
        }

        public string FrameName { get; set; }
        public double OriginalScale { get; set; }
        /// <summary>
        /// Range3d and Point3d are interop structs, so a FrameModel holds copies of them. Changing
        /// a coordinate means assigning the whole value again.
        /// </summary>
        public Range3d Range { get; set; }
        public Point3d OriginalPoint { get; set; }
        public string ReviewTableName { get; set; }
        public string Sheet { get; set; }
        public IList<TagModel> Tags { get; }
        public string FileFullName { get; set; }
    }

    /// <summary>
    /// 图框中的一个标签：TagName为大写的标签定义名，TagDesc为其中文描述
    /// </summary>
    public class TagModel
    {
        public string TagName { get; set; }
        public string TagValue { get; set; }
        public string TagDesc { get; set; }
    }

    /// <summary>
    /// 有错误标签的图框
    /// </summary>
    public class ErrorFrame
    {
        public ErrorFrame(string frameName, string sheet)
        {
            FrameName = frameName;
            Sheet = sheet;
            // Starts empty; each faulty tag's name is added to it.
            ErrTags = new List<string>();
        }

        public string FrameName { get; }
        public string Sheet { get; }
        public IList<string> ErrTags { get; }
    }

    /// <summary>
    /// 失败的文件操作
    /// </summary>
    public class FailOperation
    {
        public FailOperation(string fileName, string statusMsg)
        {
            FileName = fileName;
            StatusMsg = statusMsg;
        }

        public string FileName { get; }
        public string StatusMsg { get; }
    }
}
