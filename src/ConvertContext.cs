/*
 * Keeps the shared state of one UiPath-to-Sherpa conversion run, along with the services passed to
 * the constructor. Workflows are registered by file path and numbered. Variables are stored by
 * UiPath name, each name holding every Sherpa copy that AddUiPathVarible created and renamed for
 * it. Lookups try the deepest containers first and pick the copy whose container SearchParent
 * finds from the asking result, so inner scopes shadow outer ones. Process and folder names are
 * tracked here too, so each new one gets a unique suffix.
 */
using Helpers;
using SherpaCore;
using SherpaCore.Models;
using static SherpaCore.Models.DiagramProperty;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UiPathCnv.Business.ConvertRules;
using UiPathCnv.Business.Sherpa;
using UiPathCnv.Business.UiPath.Models;

namespace UiPathCnv.Business;

public class ConvertContext
{
    internal string LangValue { get; }
    internal string LangReference { get; }

    public const string WorkflowSuffix = "_f";

    private readonly IDictionary<string, WorkflowConvertResult> _workflowsDic = new Dictionary<string, WorkflowConvertResult>(); // Workflows by file path
    /// <summary>
    /// Key is the UiPath variable name; the set holds every Sherpa variable created for that name.
    /// </summary>
    private readonly IDictionary<string, HashSet<SherpaVarible>> _variblesDic = new Dictionary<string, HashSet<SherpaVarible>>();
    /// <summary>
    /// Process names handed out so far, each paired with the last numeric suffix used for it.
    /// </summary>
    private readonly IDictionary<string, int> _processesNamesDic = new Dictionary<string, int>();
    private readonly List<SherpaFolderInfo> _SherpaFolders = new ();

    internal int GetLastWorkflowNumber()
    {
        // Max throws on an empty sequence, so an empty registry yields 0 instead.
        return _workflowsDic.Count() == 0 ? 0 :
            _workflowsDic.Values.Select(wf => wf.Number).Max();
    }
    internal void AddWorkflow(in string workflowFilePath, WorkflowConvertResult workflowResult)
    {
        _workflowsDic.Add(workflowFilePath, workflowResult);
    }
    internal WorkflowConvertResult GetWorkflow(in string workflowFilePath) => 
        _workflowsDic.ContainsKey(workflowFilePath) ? _workflowsDic[workflowFilePath] : null;

    internal IEnumerable<SherpaVarible> GetWorkflowVaribles(string workflowName) =>
        _variblesDic.SelectMany(kv => kv.Value).Where(v => v.workflowName == workflowName);

    internal IEnumerable<string> UiPathVariblesNames => _variblesDic.Keys;

    internal IEnumerable<SherpaVarible> SherpaVaribles => _variblesDic.Values.SelectMany(vs => vs);


    /// <summary>
    /// Indexing throws KeyNotFoundException for a name never added. Candidates are tried deepest
    /// container first, so a variable in an inner scope wins over one with the same UiPath name
    /// further out. If SearchParent finds none of their containers, an exception is thrown.
    /// </summary>
    internal SherpaVarible GetVarible(in string uiPathName, in RuleConvertResult convertResult)
    {
        foreach (var varible in _variblesDic[uiPathName].OrderByDescending(x => x.ContanierResult.GetParentDeepness()))
        {
            if (convertResult.SearchParent(p => p == varible.ContanierResult) != null) return varible;
        }
        throw new Exception($"Varible {uiPathName} not found.");
    }
    /// <summary>
    /// Maps each UiPath name to the Sherpa name visible from the given result, using the same
    /// deepest-first order as GetVarible. Names with no visible copy are left out instead of
    /// throwing.
    /// </summary>
    internal IReadOnlyDictionary<string, string> GetVariblesDic(in RuleConvertResult convertResult)
    {
        Dictionary< string, string > varibles = new ();

        foreach (var kv in _variblesDic)
        {
            foreach (var varible in kv.Value.OrderByDescending(x => x.ContanierResult.GetParentDeepness()))
            {
                if(convertResult.SearchParent(p => p == varible.ContanierResult) != null)
                {
                    // Only the first match is kept, and because of the ordering it is the deepest
                    // one.
                    if (!varibles.ContainsKey(kv.Key)) varibles.Add(kv.Key, varible.Name);
                }
            }
        }

        return varibles;
    }

    /// <summary>
    /// Chooses the Sherpa name, registers the variable under its UiPath name and returns it; every
    /// variable is created with isGlobal set to true.
    /// </summary>
    internal SherpaVarible AddUiPathVarible(in string uipVarName, in TypeInfo typeInfo, in object value, in RuleConvertResult contanierResult)
    {
        string sherpaVarName = uipVarName;
        string workflowName = null;

        if (contanierResult.SearchParent(r => r is WorkflowConvertResult) is WorkflowConvertResult wf)
        {
            // Check and set varible name from Workflow
            string prefix = $"{WorkflowSuffix}{wf.Number}";
            // For example, "count" inside workflow number 3 becomes "count_f3".
            sherpaVarName = $"{uipVarName}{prefix}";
            workflowName = wf.WorkflowName;

            if (_variblesDic.ContainsKey(uipVarName))
            {
                var WorflowRegex = new Regex($@".+{prefix}_(?<dupNum>\d+)$", RegexOptions.Compiled);
                var anyWorflowRegex = new Regex($@".+{prefix}$", RegexOptions.Compiled);

                // Highest copy number among existing names: a bare "count_f3" counts as 1 and
                // "count_f3_N" as N. The new name gets the next number, so a second "count_f3"
                // becomes "count_f3_2".
                int wfDuplicatesCount = 0;
                foreach (var varible in _variblesDic[uipVarName])
                {
                    var match = WorflowRegex.Match(varible.Name);
                    if (match.Success)
                    {
                        wfDuplicatesCount = Math.Max(wfDuplicatesCount, int.Parse(match.Groups["dupNum"].Value));
                    }
                    else if (wfDuplicatesCount == 0) 
                    {
                        match = anyWorflowRegex.Match(varible.Name);
                        if(match.Success)
                        {
                            wfDuplicatesCount = 1;
                        }
                    }
                }

                if(wfDuplicatesCount > 0)
                {
                    sherpaVarName += $"_{wfDuplicatesCount+1}";
                }
            }
            else
            {
                _variblesDic.Add(uipVarName, new());
            }
            // Logged for every variable inside a workflow, even when nothing clashed, since the
            // suffix is always added.
            AddMessageToLog($"Workflow varible name. Renamed: {uipVarName} -> {sherpaVarName}");
        }
        else
        {
            if (_variblesDic.ContainsKey(uipVarName))
            {
                // The suffix is the number of copies already stored, so a second "total" becomes
                // "total_1" and a third "total_2".
                sherpaVarName = $"{uipVarName}_{_variblesDic[uipVarName].Count}";
                AddMessageToLog($"Dublicate varible name. Renamed: {uipVarName} -> {sherpaVarName}");
            }
            else
            {
                _variblesDic.Add(uipVarName, new());
            }
        }

        // Checks that the chosen name is not already used by another copy of the same UiPath name.
        Should.False(_variblesDic.ContainsKey(uipVarName) && _variblesDic[uipVarName].Any(v => v.Name == sherpaVarName));

        SherpaVarible sherpaVarible = new SherpaVarible(uipVarName, sherpaVarName, contanierResult, isGlobal: true, 
            typeInfo, value, workflowName);
        _variblesDic[uipVarName].Add(sherpaVarible);

        return sherpaVarible;
    }

    internal SherpaVarible AddUiPathVarible(in XBlock xVarible, in RuleConvertResult contanierResult)
    {
        // Reads the name from the "Name" attribute and gets type and value from
        // RuleBase.convertValue, dropping its third result. It then registers the variable as in
        // the overload above.
        string varibleName = xVarible.GetAttribute("Name");
        var (typeInfo, value, _) = RuleBase.convertValue(xVarible, this, contanierResult);
        return AddUiPathVarible(varibleName, typeInfo, value, contanierResult);
    }

    internal string GetNameForNewProcess(in string displayName, in bool isRenameForDuplicate = true)
    {
        string validFileName = displayName.MakeValidFilename() ;
        validFileName = validFileName.Replace(".", "").Trim(); // Windows doesn't allow dots at the end of file name
        if (validFileName == "Main") validFileName += "_"; 


        // Case-insensitive, so "Report" then "report" yields "report_1". Renamed results are
        // registered as keys too, and a number already taken is skipped.
        var existProcessName = _processesNamesDic.Keys.FirstOrDefault(k => string.Compare(k, validFileName, true) == 0);
        if(existProcessName != null)
        {
            if (isRenameForDuplicate)
            {
                string newProcessName;
                // The counter stored under the existing key is incremented until the suffixed name
                // is free, compared case-insensitively. The new name is then registered with its
                // own counter at 0.
                do newProcessName = $"{validFileName}_{++_processesNamesDic[existProcessName]}";
                while (_processesNamesDic.Keys.Any(k => string.Compare(k, newProcessName, true) == 0));
                _processesNamesDic.Add(newProcessName, 0);
                return newProcessName;
            }
        }
        else
        {
            _processesNamesDic.Add(validFileName, 0);
        }
        // Also reached when the name exists and renaming is off. The name is then returned as
        // given and not registered again.
        return validFileName;
    }

    internal IEnumerable<SherpaFolderInfo> SherpaFolders => _SherpaFolders;
    internal SherpaFolderInfo AddUniqueSherpaFolder(string folderName)
    {
        // Case-sensitive count of folders already added with this Key: none keeps the name, one
        // gives "Data_1", two give "Data_2".
        int dublicates = _SherpaFolders.Count(x => x.Key == folderName);

        var folderInfo = new SherpaFolderInfo(folderName, 
            dublicates == 0 ? folderName : $"{folderName}_{dublicates}");
        _SherpaFolders.AddSorted(folderInfo, SherpaFolderInfo.Comparer);
        return folderInfo;
    }

    internal BlocksPalette BlocksPalette { get; }
    internal ConvertSettings ConvertSettings { get; }
    internal Action<string> AddMessageToLog { get; }
    internal ICancellationCheck Cancellation { get; }
    internal IProgessCallback ProgessCallback { get; }
    internal IConvertStatistics Statistics { get; }
    internal DesignerItem CreateNewStart() => DesignerItem.Create(BlocksPalette, "Start");
    internal DesignerItem CreateNewStop() => DesignerItem.Create(BlocksPalette, "ReturnOrStop");
    internal string UiPathProjectFolder { get; }
    internal ExpressionLangEm Lang { get; }

    /// <summary>
    /// Only stores the arguments. Lang defaults to VisualBasic and also sets LangValue and
    /// LangReference.
    /// </summary>
    internal ConvertContext(in BlocksPalette blocksPalette, in ConvertSettings settings, in Action<string> addMessageToLog, 
        in ICancellationCheck cancellation, in IProgessCallback progessCallback, 
        in IConvertStatistics statistics, in string uiPathProjectFolder,    in ExpressionLangEm lang = ExpressionLangEm.VisualBasic
        )
    {
        BlocksPalette = blocksPalette;
        ConvertSettings = settings;
        AddMessageToLog = addMessageToLog;
        Cancellation = cancellation;
        ProgessCallback = progessCallback;
        Statistics = statistics;
        UiPathProjectFolder = uiPathProjectFolder;
        Lang = lang;
        // With the default VisualBasic this gives "VisualBasicValue" and "VisualBasicReference".
        LangValue = $"{lang}Value";
        LangReference = $"{lang}Reference";
    }
}
