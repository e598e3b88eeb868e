/*
 * Converts a UiPath project into a Sherpa project on disk, and separately walks the main workflow
 * to feed statistics. Convert reads the project JSON, loads the main XAML, takes the single block
 * under the root Activity and passes it to the rule that RuleBase.FindRule picks for it.
 * Root.CreateFrom then turns the converted result into a tree of Root processes, using the
 * injected linker and arranger. That tree is walked twice: first to build the project's folder and
 * file model and check variable counts, then to write each process file. Cancellation is polled
 * between stages, and the progress callbacks mark when each stage ends and saving starts.
 */
using Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using UiPathCnv.Business.ConvertRules;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business
{
    /// <summary>
    /// Only IsCleanProjectResultFolder is read in this file; the whole record is also handed to
    /// ConvertContext.
    /// </summary>
    public record ConvertSettings(bool IsCleanProjectResultFolder,
                                  bool IsCollapsedToDoContainers,
                                  bool IsAddStopForToDoContainers,
                                  bool IsOuterXmlAsToDoName,
                                  int MinToDoActivitiesCount);

    public class Convertor : UiPathCnv.Business.Sherpa.IConvertor
    {
        public const string MainProcessName = "Main";

        /// <summary>
        /// The palette goes into ConvertContext, while the linker and arranger are passed to
        /// Root.CreateFrom.
        /// </summary>
        private readonly SherpaCore.BlocksPalette _blocksPalette;
        private readonly ILinker _linker;
        private readonly IPositionsArranger _arranger;

        public Convertor(SherpaCore.BlocksPalette blocksPalette, ILinker linker, IPositionsArranger arranger)
        {
            _blocksPalette = blocksPalette;
            _linker = linker;
            _arranger = arranger;
        }

        public ConvertResult Convert(in string uiPathProjectFile, in string sherpaProjectsFolder, in ConvertSettings settings, in Action<string> addMessageToLog, in ICancellationCheck cancellation, in IProgessCallback progessCallback, in IConvertStatistics statistics)
        {
            Should.True(File.Exists(uiPathProjectFile));
            Should.True(Directory.Exists(sherpaProjectsFolder));
            MyGuid.Reset();
            progessCallback.Convert.Start();
            var uiPathProject = JsonConvert.DeserializeObject<UiPathProject>(File.ReadAllText(uiPathProjectFile));
            var uiPathProjectFolder = Path.GetDirectoryName(uiPathProjectFile);
            // The project JSON's main entry is resolved relative to the folder holding the project
            // file.
            var uiPathMainProjectFile = Path.Combine(uiPathProjectFolder, uiPathProject.main);
            var mainSyntax = XDocument.Load(uiPathMainProjectFile);
            var syntaxTree = XBlock.Create(mainSyntax);
            var sherpaProjectFilePath = string.Empty;
            var context = new ConvertContext(in _blocksPalette, in settings, in addMessageToLog, in cancellation, in progessCallback, in statistics, in uiPathProjectFolder, uiPathProject.expressionLanguage);
            Should.True(() => syntaxTree.ActivityName == "Activity");
            // Single throws unless the root Activity has exactly one block child.
            var activity = syntaxTree.Children.Single(x => x.IsBlock);
            var converted = RuleBase.FindRule(activity).Convert(activity, context, new OptionalContext());
            cancellation.Check();
            // The top process is built with no Sherpa folder and marked as main, so later walks
            // place it at the project root.
            var rootNode = Root.CreateFrom(in converted, in context, MainProcessName, in _linker, in _arranger, sherpaFolder: null, isMain: true);
            cancellation.Check();
            var sherpaProjectFolder = Path.Combine(sherpaProjectsFolder, uiPathProject.name);
            FileHelper.EnsureFolderExists(ref sherpaProjectFolder);
            if (settings.IsCleanProjectResultFolder)
                FileHelper.CleanFolder(ref sherpaProjectFolder);

            // Collects the property names of each process registered below, to be checked against
            // context.SherpaVaribles.
            List<string> cheeckVars = new List<string>();
            var sherpaProject = new SherpaCore.Models.SherpaProject();
            var mainSherpaFolder = new SherpaCore.Models.SherpaFolder(string.Empty);
            sherpaProject.AddUniqueFolder(mainSherpaFolder);
            mainSherpaFolder.AddUniqueFile(new SherpaCore.Models.SherpaFile("Main.process", true, true));
            // The processes folder is attached to the model only at the end, and only if some
            // process without its own folder was added to it.
            var processesSherpaFolder = new SherpaCore.Models.SherpaFolder("processes");
            Dictionary<string, SherpaCore.Models.SherpaFolder> foldersDic = new Dictionary<string, SherpaCore.Models.SherpaFolder>();

            // Dictionary.Add throws if two context folders share a name.
            foreach (var el in context.SherpaFolders)
            {
                var sherpaFolder = new SherpaCore.Models.SherpaFolder(el.Name);
                mainSherpaFolder.AddUniqueFolder(sherpaFolder);
                foldersDic.Add(el.Name, sherpaFolder);
            }
            
            // The main process always contributes its properties. Any other process contributes
            // only when AddUniqueFile returns true, so one that appears twice in the tree with the
            // same name and folder is counted once. The foldersDic lookup throws if a process
            // names a folder not listed in context.SherpaFolders.
            ForEachProcess(in rootNode, process =>
            {
                if (process.IsMain)
                {
                    cheeckVars.AddRange(process.Properties.Select(p => p.Name));                    
                    return;
                }

                var sherpaFileName = process.ProcessName + ".process";
                var sherpaFolder = process.SherpaFolder is null ? processesSherpaFolder : foldersDic[process.SherpaFolder.Name];
                if (sherpaFolder.AddUniqueFile(new SherpaCore.Models.SherpaFile(sherpaFileName, false, false)))
                {
                    cheeckVars.AddRange(process.Properties.Select(p => p.Name));
                }
            });

            if(processesSherpaFolder.Files.Count() > 0)
                mainSherpaFolder.AddUniqueFolder(processesSherpaFolder);

            // Both lists are sorted, so SequenceEqual compares them as multisets. For example,
            // vars [a, b, c] and cheeckVars [a, b] log "2 != 3(should!): c". Except yields only
            // the distinct names missing from cheeckVars, so duplicates or extra names can give a
            // logged list that is empty.
            cheeckVars.Sort();
            var vars = context.SherpaVaribles.Select(v => v.Name).ToList();
            vars.Sort();            
            var outLst = vars.Except(cheeckVars).ToList();
            if(!cheeckVars.SequenceEqual(vars))
            {
                var outStr = string.Join(", ", outLst);
                context.AddMessageToLog($"Variables count error: {cheeckVars.Count} != {vars.Count}(should!): {outStr}");
            }

            // Link and Arrangement are ended here, after Root.CreateFrom has finished building the
            // tree.
            progessCallback.Convert.End();
            progessCallback.Link.End();
            progessCallback.Arrangement.End();
            progessCallback.Save.Start();
            // The project manifest is written before any process file.
            string serialized = Newtonsoft.Json.JsonConvert.SerializeObject(sherpaProject, Formatting.Indented);
            cancellation.Check();
            sherpaProjectFilePath = Path.Combine(sherpaProjectFolder, $"{uiPathProject.name}.sherpa");
            File.WriteAllText(sherpaProjectFilePath, serialized);
            // Only direct children of rootNode are counted here; deeper processes get their folder
            // from EnsureFolderExists during the write loop.
            if (rootNode.Processes.Count(p => p.SherpaFolder == null) > 0)
            {
                var processesFolder = Path.Combine(sherpaProjectFolder, "processes");
                FileHelper.EnsureFolderExists(ref processesFolder);
            }

            List<string> savedProcesses = new List<string>();
            // A lambda cannot capture an in parameter, so the cancellation check is copied to a
            // local first.
            var cancellationCopy = cancellation;
            ForEachProcess(in rootNode, process =>
            {
                cancellationCopy.Check();
                var sherpaProcessFileContent = process.ToXml();
                // The main process goes to the project folder. Others go to their own Sherpa
                // folder, or to "processes" when they have none.
                var folderPath = process.IsMain ? sherpaProjectFolder : Path.Combine(sherpaProjectFolder, process.SherpaFolder?.Name ?? "processes");
               
                cancellationCopy.Check();
                FileHelper.EnsureFolderExists(ref folderPath);
                var filePath = Path.Combine(folderPath, $"{process.ProcessName}.process");

                // The first process written to a path wins and later ones with the same path are
                // skipped, which matches the AddUniqueFile rule used in the model.
                if (!savedProcesses.Contains(filePath))
                {
                    File.WriteAllText(filePath, sherpaProcessFileContent);
                    savedProcesses.Add(filePath);
                }
            });

            return new ConvertResult(sherpaProjectFilePath, syntaxTree);
        }

        /// <summary>
        /// Repeats Convert's loading steps without converting anything, and files every counted
        /// block under the main process name.
        /// </summary>
        public void CollectStatistics(in string uiPathProjectFile, in Action<string> addMessageToLog, in ICancellationCheck cancellation, IStatistics statistics)
        {
            Should.True(File.Exists(uiPathProjectFile));
            var uiPathProject = JsonConvert.DeserializeObject<UiPathProject>(File.ReadAllText(uiPathProjectFile));
            var uiPathProjectFolder = Path.GetDirectoryName(uiPathProjectFile);
            var uiPathMainProjectFile = Path.Combine(uiPathProjectFolder, uiPathProject.main);
            var mainSyntax = XDocument.Load(uiPathMainProjectFile);
            var xRoot = XBlock.Create(mainSyntax);
            Should.True(() => xRoot.ActivityName == "Activity");
            xRoot = xRoot.Children.Single(x => x.IsBlock);

            ForEachBlock(in xRoot, xBlock =>
            {
                statistics.Add(MainProcessName, xBlock);
            });
        }

        /// <summary>
        /// Both explicit interface members forward to the public methods.
        /// </summary>
        ConvertResult Sherpa.IConvertor.Convert(in string uiPathProjectFile, in string sherpaProjectsFolder, in ConvertSettings settings, in Action<string> addMessageToLog, in ICancellationCheck cancellation, in IProgessCallback progessCallback, in IConvertStatistics statistics) => Convert(in uiPathProjectFile, in sherpaProjectsFolder, in settings, in addMessageToLog, in cancellation, in progessCallback, in statistics);        

        void Sherpa.IConvertor.CollectStatistics(in string uiPathProjectFile, in Action<string> addMessageToLog, in ICancellationCheck cancellation, Sherpa.IStatistics statistics) => CollectStatistics(in uiPathProjectFile, in addMessageToLog, in cancellation, statistics);

        /// <summary>
        /// Depth-first and pre-order: each process is visited before its children, in the order of
        /// the Processes list.
        /// </summary>
        internal static void ForEachProcess(in Root process, in Action<Root> action)
        {
            action(process);
            foreach (var child in process.Processes)
            {
                ForEachProcess(in child, in action);
            }
        }

        /// <summary>
        /// A Sequence with no block children is skipped along with its whole subtree, even if it
        /// has non-block children. A Catch block is not reported, but its children are still
        /// walked. A CommentOut block is reported if it is a block, but its children are not
        /// visited.
        /// </summary>
        internal static void ForEachBlock(in XBlock xBlock, in Action<XBlock> action)
        {
            if (xBlock.ActivityName == "Sequence" && xBlock.Children.Where(x => x.IsBlock).Count() == 0)
                return;

            if (xBlock.IsBlock && xBlock.ActivityName != "Catch")
                action(xBlock);

            if (xBlock.ActivityName != "CommentOut")
            {
                foreach (var child in xBlock.Children)
                {
                    ForEachBlock(in child, in action);
                }
            }
        }
    }

    /// <summary>
    /// Returns the written .sherpa path together with the parsed UiPath tree.
    /// </summary>
    public record ConvertResult(string SherpaProjectFilePath, XBlock SyntaxTree);
}
