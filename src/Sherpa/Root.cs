/*
 * Builds the Sherpa process diagram for one converted workflow and writes it out as XML.
 * CreateFrom always adds a Start item. It then adds either a Stop item joined directly to Start
 * for an empty result, or whatever the ILinker produces. After linking, it drops connections whose
 * endpoint items are missing and copies the matching session variables into diagram properties.
 * ToXml then writes the items, connections and properties in that order. Linker code reaches the
 * private lists through FriendToLinker, and connections pass through ConnectionsList's duplicate
 * and single-output checks.
 */
using Helpers;
using SherpaCore.Models;
using UiPathCnv.Business.ConvertRules;

namespace UiPathCnv.Business.Sherpa;
/// <summary>
/// The model of Sherpa xml.
/// </summary>
public class Root : IXmlable
{
    internal IEnumerable<DesignerItem> DesignerItems => _DesignerItems;
    private readonly List<DesignerItem> _DesignerItems = [];

    internal IEnumerable<Connection> Connections => _Connections;
    /// <summary>
    /// The field's static type must stay ConnectionsList, because its Add hides List.Add with new
    /// rather than overriding it; adding through a List&lt;Connection&gt; or IList reference would
    /// skip the checks.
    /// </summary>
    private readonly ConnectionsList _Connections = [];

    internal IEnumerable<Root> Processes => _Processes;
    private readonly IList<Root> _Processes = [];

    internal IEnumerable<DiagramProperty> Properties => _Properties;
    private readonly IList<DiagramProperty> _Properties = [];

    internal string ProcessName { get; }
    internal RuleConvertResult Start { get; }
    internal RuleConvertResult Stop { get; }
    internal bool IsMain { get; }
    internal SherpaFolderInfo SherpaFolder { get; }
    /// <summary>
    /// The constructor is private, so code in this file builds every instance through CreateFrom.
    /// </summary>
    private Root(in string processName, in RuleConvertResult start, in RuleConvertResult stop, SherpaFolderInfo sherpaFolder, in bool isMain)
    {
        ProcessName = processName;
        Start = start;
        Stop = stop;
        IsMain = isMain;
        SherpaFolder = sherpaFolder;
    }

    /// <summary>
    /// Start and Stop get fresh head items from the context; the Stop item is added to the diagram
    /// here only in the empty case, otherwise the linker decides the layout.
    /// </summary>
    internal static Root CreateFrom(in RuleConvertResult convertResult, in ConvertContext contex
        , in string processName, in ILinker linker, in IPositionsArranger arranger, in SherpaFolderInfo sherpaFolder, in bool isMain = false)
    {
        Root root = new(processName
            , new() { HeadItem = contex.CreateNewStart() }
            , new() { HeadItem = contex.CreateNewStop() }
            , sherpaFolder
            , isMain);
        root._DesignerItems.Add(root.Start.HeadItem);

        // The result counts as empty when it is null or is a SequenceConvertResult with zero
        // Results. For example, an empty sequence yields Start→Stop, variables and a log message,
        // while null yields only Start→Stop.
        if (convertResult is null || (convertResult is SequenceConvertResult s && s.Results.Count() == 0))
        {
            root._DesignerItems.Add(root.Stop.HeadItem);
            root._Connections.Add(root.Start.HeadItem.To(root.Stop.HeadItem));
            arranger.ArrangeEmptyProject(root.Start.HeadItem, root.Stop.HeadItem);
            if (convertResult is not null)
            {
                AddProcessesVaribles(root, contex, convertResult);
                contex.AddMessageToLog($"The '{processName}' is empty.");
            }
        }
        else
        {
            linker.Link(root, convertResult, contex, arranger);

            // Invalid connections are collected first and removed after the loop, since removing
            // from the list inside the foreach would throw InvalidOperationException.
            HashSet<Connection> removedConnections = [];
            foreach (Connection c in root.Connections)
            {
                contex.Cancellation.Check();
                // Each lookup scans all items, so this check costs items × connections.
                DesignerItem? i1 = root.DesignerItems.FirstOrDefault(i => i.ID == c.SourceID);
                DesignerItem? i2 = root.DesignerItems.FirstOrDefault(i => i.ID == c.SinkID);
                // A connection whose source or sink ID matches no item is dropped and logged;
                // "absent item!!!" marks the missing end.
                if (i1 is null || i2 is null)
                {
                    removedConnections.Add(c);
                    string id1 = c.SourceID.ToString();
                    string id2 = c.SinkID.ToString();
                    contex.AddMessageToLog($"Removed invalid connection {c.SourceConnectorName}(\"{id1}\"-{(i1 is null ? "absent item!!!" : i1.Content.InternalName)}) --> {c.SinkConnectorName}(\"{id2}\"-{(i2 is null ? "absent item!!!" : i2.Content.InternalName)}) in the \"{root.ProcessName}\" process.");
                }
            }

            foreach (Connection c in removedConnections)
            {
                root._Connections.Remove(c);
            }

            AddProcessesVaribles(root, contex, convertResult);
        }
        return root;
    }

    /// <summary>
    /// Converts the Root object to an XML string.
    /// </summary>
    /// <param name="renderMode">The render mode for the XML.</param>
    /// <returns>The XML string representation of the Root object.</returns>
    public string ToXml(TagRenderMode renderMode = TagRenderMode.Normal)
    {
        // Output order is DesignerItems, then Connections, then Properties, all inside a Root
        // element; an empty Connections or Properties becomes a self-closing element.
        TagBuilder designerItemsTag = new(nameof(DesignerItems));

        foreach (DesignerItem item in DesignerItems)
        {
            designerItemsTag.InnerHtml += item.ToXml(TagRenderMode.Normal);
        }

        TagBuilder rootTag = new(nameof(Root))
        {
            InnerHtml = designerItemsTag.ToString(TagRenderMode.Normal),
        };

        TagBuilder connectionsTag = new(nameof(Connections));

        foreach (Connection connection in Connections)
        {
            connectionsTag.InnerHtml += connection.ToXml(TagRenderMode.Normal);
        }

        rootTag.InnerHtml += connectionsTag.ToString(Connections.Count() > 0 ? TagRenderMode.Normal : TagRenderMode.EmptyElement);

        TagBuilder propertiesTag = new(nameof(Properties));

        foreach (DiagramProperty property in _Properties)
        {
            // Each property is written as a self-closing element.
            propertiesTag.InnerHtml += property.ToXml(TagRenderMode.EmptyElement);
        }

        rootTag.InnerHtml += propertiesTag.ToString(_Properties.Count > 0 ? TagRenderMode.Normal : TagRenderMode.EmptyElement);

        // The XML declaration is added ahead of the indented Root element and is not itself passed
        // through XmlIdent.
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + rootTag.ToString(renderMode).XmlIdent();
    }

    /// <summary>
    /// Add the main process variables to the current process. HACK: based on temporary sesssion information.
    /// </summary>
    internal static void AddProcessesVaribles(in Root root, in ConvertContext contex, in RuleConvertResult convertResult)
    {
        // Variables are chosen in one of two ways. A WorkflowConvertResult takes every variable
        // whose workflowName equals its WorkflowName, and its Root must not be main. Any other
        // result takes only variables with a null workflowName; each selected variable becomes an
        // In property.
        RuleConvertResult crnConvRes = convertResult;
        WorkflowConvertResult? workflowResult = crnConvRes as WorkflowConvertResult;

        if (workflowResult is not null)
        {
            Should.False(root.IsMain);
            foreach (var v in contex.SherpaVaribles
                .Where(v=> v.workflowName == workflowResult.WorkflowName))
            { 
                contex.Cancellation.Check();
                root._Properties.Add(DiagramProperty.Create(v.Name, v.Value, v.Type, v.isGlobal, ParamDirectionEm.In));
            }
        }
        else
        {
            foreach (var v in contex.SherpaVaribles
                .Where(v => v.workflowName == null))
            { 
                contex.Cancellation.Check();
                var p = v.OwnerProcess;
                // A result without a Parent is the top level, and its Root must be main; it takes
                // only variables with no OwnerProcess. A nested result takes the variables whose
                // OwnerProcess is that Parent.
                if (convertResult.Parent is null)
                {
                    Should.True(root.IsMain);
                    if (p is null)
                    {
                        root._Properties.Add(DiagramProperty.Create(v.Name, v.Value, v.Type, v.isGlobal, ParamDirectionEm.In));
                    }
                }
                else
                {
                    if (convertResult.Parent == p)
                    {
                        root._Properties.Add(DiagramProperty.Create(v.Name, v.Value, v.Type, v.isGlobal, ParamDirectionEm.In));
                    }
                }
            }
        }
    }

    #region FriendToLinker
    /// <summary>
    /// Access to internals from <see cref="Linker"/> and similiar
    /// </summary>
    public class FriendToLinker
    {
        /// <summary>
        /// The accessors are protected static, so only classes derived from FriendToLinker can call
        /// them, and being nested in Root lets them return the private lists.
        /// </summary>
        protected static ConnectionsList get_Connections(in Root root) => root._Connections;
        protected static IList<DesignerItem> get_DesignerItems(in Root root) => root._DesignerItems;
        protected static IList<Root> get_Processes(in Root root) => root._Processes;
    }
    #endregion //FriendToLinker

    /// <summary>
    /// The Connection list
    /// </summary>
    public class ConnectionsList : List<Connection>
    {
        /// <summary>
        /// A connection is rejected when its source ID and source connector are already used,
        /// whatever its sink. A full repeat of source, sink and source connector gets the more
        /// specific "Dublicate connection" message, which is checked first.
        /// </summary>
        internal new void Add(Connection c)
        {
            bool found = this.Any(x => x.SourceID == c.SourceID && x.SinkID == c.SinkID && x.SourceConnectorName == c.SourceConnectorName);
            Exception ex = new ArgumentException("Dublicate connection");
            Should.False(found, ex);

            // For example, with A.Out→B present, adding A.Out→C fails here, while A.Out→B already
            // failed on the check above.
            found = this.Any(x => x.SourceID == c.SourceID && x.SourceConnectorName == c.SourceConnectorName);
            ex = new ArgumentException("The same Out connection can be only one");
            Should.False(found, ex);
            base.Add(c);
        }
    }
}

/// <summary>
/// The key and the name of a Sherpa folder
/// </summary>
internal record SherpaFolderInfo ( in string Key, in string Name)
{
    /// <summary>
    /// Folders are ordered by Name alone with string.CompareTo, which follows the current culture;
    /// Key plays no part.
    /// </summary>
    public static readonly IComparer<SherpaFolderInfo> Comparer = Comparer<SherpaFolderInfo>.Create((x, y) => x.Name.CompareTo(y.Name));
}
