/*
 * Bindable node of the project tree, holding folders and design documents. Each node keeps two
 * child collections, and Children merges them into one CompositeCollection with folders first.
 * Parent links let ParentsInHierarch rebuild the ancestor path. Checking a node pushes that state
 * down to its document children. The view flags raise change notifications.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using PimsWebReference.ServiceXml;
using NorreNex.ViewModel.Common;


namespace NorreNex.ViewModel.Model
{
    /// <summary>
    /// 工程层树结构实体类，包含（文件夹 和 设计文档）
    /// </summary>
    public class ProFolTreeModel : NotificationObject
    {
        public string ProjectId { get; set; }     //ProjectId
        public string SpecialtyCode { get; set; }     //SpecialtyCode
        public ImageIndex Type { get; set; }          //可关联 ICommon.EImageType(工程、文件夹、设计文档)
        public string FolderName { get; set; }        //名称
        public string FolderId { get; set; }          //文件夹ID
        public int? FolderIndex { get; set; }       //排序
        public PimsXmlModel PimsDgnInfo { get; set; }

        private bool _isSelected;     //是否选中
        private bool _isChecked;
        private bool _isExpanded;     //是否展开
        private ObservableCollection<ProFolTreeModel> _folChildren;   //文件夹孩子节点
        private ObservableCollection<DocModel> _docChildren; //文档孩子节点
        /// <summary>
        /// Defaults to Collapsed, so a check box appears only where a caller sets it to Visible.
        /// </summary>
        private Visibility _showCheckBox=Visibility.Collapsed;//是否显示check框（主要用于工作空间，卷册级）
        public bool IsSelected                        //选中属性值
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Copies the value to each direct document child only. Folder children are not touched, so
        /// checking does not cascade into sub-folders. DocChildren must be non-null when this runs.
        /// </summary>
        public bool IsChecked                         //是否选中
        {
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
                foreach (var child in DocChildren)
                {
                    child.IsChecked = value;
                }
            }
            get { return _isChecked; }
        }

        public Visibility ShowCheckBox
        {
            set
            {
                _showCheckBox = value;
                RaisePropertyChanged("ShowCheckBox");
            }
            get { return _showCheckBox; }
        }

        public bool IsExpanded                        //节点展开状态
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Replacing the collection raises FolChildren but not Children.
        /// </summary>
        public ObservableCollection<ProFolTreeModel> FolChildren   //孩子节点(文件夹)
        {
            get { return _folChildren; }
            set
            {
                _folChildren = value;
                RaisePropertyChanged("FolChildren");
            }
        }

        public ObservableCollection<DocModel> DocChildren //孩子节点(设计文档)
        {
            get { return _docChildren; }
            set
            {
                _docChildren = value;
                RaisePropertyChanged("DocChildren");
            }
        }

        private bool _highlight;
        public bool Highlight                         //是否高亮显示
        {
            get { return _highlight; }
            set
            {
                _highlight = value;
                RaisePropertyChanged("Highlight");
            }
        }

        private bool _currDocHLight;
        public bool CurrDocHLight                         //是否高亮显示
        {
            get { return _currDocHLight; }
            set
            {
                _currDocHLight = value;
                RaisePropertyChanged("CurrDocHLight");
            }
        }

        public string ModelVolumeCode { get; set; }
        public string OriginalVolumeId { get; set; }

        //获取所有的节点(文件夹和设计文档)
        public CompositeCollection Children
        {
            // Builds a new CompositeCollection on each read, wrapping the collections present at
            // that moment. Items added inside them show through. A collection swapped in later is
            // not seen by one already read.
            get
            {
                return new CompositeCollection()
                {
                    new CollectionContainer { Collection = FolChildren },
                    new CollectionContainer { Collection = DocChildren }
                };
            }
        }

        public ProFolTreeModel Parent { get; set; }    //父节点

        // 根据当前节点，按顺序获取其所有父节点集合（不包含当前节点）
        public ObservableCollection<ProFolTreeModel> ParentsInHierarch
        {
            get
            {
                return GetParentsInHierarch();
            }
        }

        // 根据当前节点，按顺序获取其所有父节点集合（不包含当前节点）
        private ObservableCollection<ProFolTreeModel> GetParentsInHierarch()
        {
            // Recurses to the root first and then appends the direct parent, so the list runs root
            // first. Example: for C under B under A, C gets [A, B] and A gets an empty list. The
            // Parent chain must not form a cycle.
            var parents = Parent != null ? Parent.GetParentsInHierarch() : new ObservableCollection<ProFolTreeModel>();
            if (Parent != null)
                parents.Add(Parent);
            return parents;
        }


        /// <summary>
        /// Fills the backing fields directly, so no notification is raised, and IsChecked can
        /// iterate DocChildren from the start.
        /// </summary>
        public ProFolTreeModel()
        {
            _folChildren = new ObservableCollection<ProFolTreeModel>();
            _docChildren = new ObservableCollection<DocModel>();
        }
    }
}
