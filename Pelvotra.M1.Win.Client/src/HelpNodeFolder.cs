/*
 * Builds one level of a browsable help tree from a directory. Each read of Children scans the disk
 * again, nothing is cached. Subfolders become folder nodes, and HTML pages become page nodes
 * titled from their content, so a folder node's own Children open the next level down.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;

namespace Pelvotra.M1.Win.Client
{
    public class HelpNodeFolder : BaseHelpTips
    {
        public DirectoryInfo Info { get; set; }

        public IList<BaseHelpTips> Children
        {
            get
            {
                return GetChildren();
            }
        }

        private IList<BaseHelpTips> GetChildren()
        {
            List<BaseHelpTips> items = new List<BaseHelpTips>();

            // Info must be set before Children is read. The name is lower-cased before the check,
            // so folders named IMG or Img are skipped too.
            foreach (var subFolder in Info.GetDirectories().Where(d => d.Name.ToLower() != "img"))
            {
                var node = new HelpNodeFolder();
                node.Info = subFolder;
                node.Name = subFolder.Name;
                items.Add(node);
            }

            // Folders are added before pages, so the list shows subfolders first.
            foreach (var fileInfo in Info.GetFiles("*.html"))
            {
                if (fileInfo.Name.ToLower() == "index.html")
                    continue;

                // The whole page is read only to take its title, and PhysicalPath keeps the file's
                // location.
                StreamReader tipsReader = new StreamReader(fileInfo.FullName);
                TipsHelpNode tipsNode = new TipsHelpNode();
                tipsNode.Name = Utilities.GetTitle(tipsReader.ReadToEnd());
                tipsReader.Close();
                tipsNode.PhysicalPath = fileInfo.FullName;

                items.Add(tipsNode);
            }

            return items;
        }
    }
}
