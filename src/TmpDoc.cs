/*
 * Two static classes hold shared state and no logic: CurrDocument keeps an active DocModel, its
 * DocRefModel list, a checkout flag and two selected ids, and TmpDocument keeps a selected
 * DocModel, a DocModel list, a string map and a flag. All start null or false.
 */
using NorreNex.ViewModel.Model;
using System.Collections.Generic;

namespace NorreNex
{
    public static class CurrDocument
    {
        public static IList<DocRefModel> ActiveRefDoc { get; set; }

        public static DocModel ActiveDoc { get; set; }
        
        public static bool IsCheckout { get; set; }

        public static string SelectedProjectId { get; set; }

        public static string SelectedFolderId { get; set; }
    }

    public static class TmpDocument
    {
        public static IList<DocModel> SelectRefDoc { get; set; }

        public static DocModel SelectDoc { get; set; }

        public static IDictionary<string, string> DownloadedFilesWithOpen { get; set; }

        public static bool IsPimsDgnOpr;
    }
}
