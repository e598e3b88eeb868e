/*
 * Lays out a converted process graph by rewriting each designer item's Left and Top. Arrange
 * resets every item to zero. setRelativePositions then turns each connection's source connector
 * name into an offset of the sink from its source, and two depth-first walks from the start item
 * sum those offsets along the current path to get absolute Top and Left. Items are then centred on
 * the widest one, the stop item goes past the extremes, other clusters are stacked below the start
 * cluster, and items with no incoming connection are laid out as extra trees to the right.
 */
using Helpers;
using SherpaCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using UiPathCnv.Business.ConvertRules;

namespace UiPathCnv.Business.Sherpa
{
    /// <summary>
    /// Arranges positions of factory-create items on the graph
    /// </summary>
    public class PositionsArranger : DesignerItem.FriendToArranger, IPositionsArranger
    {
        /// <summary>
        /// Vertical distance between stacked items; it is also added below cluster bottoms and
        /// before the stop item.
        /// </summary>
        private const int VerticalGap = 80;
        /// <summary>
        /// Horizontal gap between a source and a sink placed to its right; for Yes1..Yes5 it is
        /// scaled by the branch index.
        /// </summary>
        private const int HorizontalStep = 110;

        // variables using problem resolved:
        // переменные в замыкании лямбд реализованы как указатели, а кватлив ругается как на "доступ
        // к модифицированному замыканию"
        private static void setTop(in DesignerItem item, int value)
        {
            // Overwrites Top by giving changeTop a function that ignores the old value; setLeft
            // does the same for Left.
            changeTop(in item, _ => value);
        }

        /// <summary>
        /// Changes Left and Top of the designer items to reflect the graph nicly
        /// </summary>
        public void Arrange(in Root root, in ConvertContext contex, in IReadOnlyDictionary<Guid, RuleConvertResult> idsResultsDic)
        {
            // Cancellation is polled between stages so a long layout can be abandoned part-way.
            contex.Cancellation.Check();

            contex.ProgessCallback.Arrangement.Start();
            // Both maps start at 0 for every item, and items that are never a sink keep that 0
            // offset.
            var relativeLeft = new RelativePosition(root.DesignerItems);
            var relativeTop = new RelativePosition(root.DesignerItems);

            // The reset matters because the Top walk keeps the larger of the current Top and the
            // path sum, so leftover positions would push items down.
            foreach (var i in root.DesignerItems)
            {
                setTop(in i, 0);
                PositionsArranger.setLeft(i, 0);
            }

            // Offsets are filled once here and read by both walks below.
            setRelativePositions(root.Connections, root.DesignerItems, in relativeLeft, in relativeTop, in idsResultsDic);

            contex.Cancellation.Check();

            // Each walk gets a fresh path-offset dictionary and visited set, so the Top and Left
            // walks do not share state.
            arrangeChildItemsByTop(
                root.Start.HeadItem,
            root.Connections,
                root.DesignerItems,
                relativeLeft,
                relativeTop,
                new Dictionary<Guid, int>(),
                new HashSet<Guid>()
            );

            contex.Cancellation.Check();

            arrangeChildItemsByLeft(
                root.Start.HeadItem,
                root.Connections,
                root.DesignerItems,
                relativeLeft,
                relativeTop,
                new Dictionary<Guid, int>(),
                new HashSet<Guid>()
            );

            contex.Cancellation.Check();

            // Max throws on an empty sequence, so at least one designer item is required. Each
            // item moves right by half its width shortfall: with a widest item of 200, an item of
            // 120 gains 40 on Left.
            var maxWidth = root.DesignerItems.Max(i => i.Width);
            foreach (var i in root.DesignerItems)
            {
                contex.Cancellation.Check();

                changeLeft(in i, x => x + (maxWidth - i.Width) / 2);
            }

            // The maxima are taken after centring. Example: maxTop 900 puts the stop item at Top
            // 900 + 80 + 100 = 1080.
            var maxTop = root.DesignerItems.Max(i => i.Top);
            var maxLeft = root.DesignerItems.Max(i => i.Left);

            setTop(root.Stop.HeadItem, maxTop + VerticalGap + 100);
            setLeft(root.Stop.HeadItem, maxLeft + HorizontalStep + 100);

            contex.Cancellation.Check();

            // Clusters are stacked before unlinked root items are handled, and those root items
            // are then walked again from their own positions.
            arrangeLinkedClusters(root, contex);

            contex.Cancellation.Check();

            arrangeUnlinkedRootItems(root, contex, idsResultsDic);
        }

        /// <summary>
        /// Makes project graph with only start and stop nodes. The layout is made vertical.
        /// </summary>
        public void ArrangeEmptyProject(in DesignerItem start, in DesignerItem stop)
        {
            // Only the stop item's Top changes, so it sits one gap under the start item.
            Should.True(start.Content.InternalName == "Start");
            Should.True(stop.Content.InternalName == "ReturnOrStop");

            setTop(stop, start.Height + VerticalGap);
        }

        /// <summary>
        /// Maps item IDs to an integer offset from the item's source. An item with no entry reads
        /// as 0.
        /// </summary>
        private class RelativePosition
        {
            private readonly Dictionary<Guid, int> _positionsDic = new Dictionary<Guid, int>();

            public RelativePosition(IEnumerable<DesignerItem> items)
            {
                foreach (var i in items)
                {
                    this[i] = 0;
                }
            }
            public int this[DesignerItem item]
            {
                // Lookup is by ID, so two DesignerItem instances with the same ID share one slot.
                get { return _positionsDic.ContainsKey(item.ID) ? _positionsDic[item.ID] : 0; }
                set { _positionsDic[item.ID] = value; }
            }
        }

        internal static void setLeft(in DesignerItem item, int value)
        {
            changeLeft(in item, _ => value);
        }

        private static void setRelativePositions(
            in IEnumerable<Connection> connections,
            in IEnumerable<DesignerItem> designerItems,
            in RelativePosition relativeLeft, in RelativePosition relativeTop,
            in IReadOnlyDictionary<Guid, RuleConvertResult> idsResultsDic)
        {
            foreach (Connection c in connections)
            {
                // Connections whose source or sink has no convert result are ignored and leave the
                // offsets at 0. Single throws if an ID matches no item or more than one item.
                if (!idsResultsDic.ContainsKey(c.SourceID) || !idsResultsDic.ContainsKey(c.SinkID))
                    continue;
                var source = designerItems.Single(i => i.ID == c.SourceID);
                var sink = designerItems.Single(i => i.ID == c.SinkID);

                // Side connectors put the sink to the right of the source, centred vertically on
                // it: a source height of 60 and a sink height of 40 give a Top offset of 10.
                if (c.SourceConnectorName == "No" || c.SourceConnectorName == "Out"
                    || c.SourceConnectorName == "Iteration"
                    || c.SourceConnectorName == "Item"
                    || c.SourceConnectorName == "Row"
                    || c.SourceConnectorName == "Index"
                    || c.SourceConnectorName == "Error"
                    )
                {
                    relativeLeft[sink] = source.Width + HorizontalStep;
                    relativeTop[sink] = (source.Height - sink.Height) / 2;

                    // The Error branch of a TryCatchContainer is pushed 220 further, for a total
                    // of source.Width + 330.
                    if (c.SourceConnectorName == "Error" && source.Content.InternalName == "TryCatchContainer")
                    {
                        relativeLeft[sink] += 220;
                    }

                }
                else if (c.SourceConnectorName == "Yes1"
                    || c.SourceConnectorName == "Yes2"
                    || c.SourceConnectorName == "Yes3"
                    || c.SourceConnectorName == "Yes4"
                    || c.SourceConnectorName == "Yes5"
                )
                {
                    // Yes1..Yes5 fan out diagonally, each one further right and lower. Example: a
                    // source 100 wide and 100 high on Yes3 gives Left (100 + 110) * 3 + 10 = 640
                    // and Top (100 / 5) * 3 = 60.
                    relativeLeft[sink] = source.Width + HorizontalStep;

                    // The digit after "Yes" is parsed as the branch index, and the names accepted
                    // above limit it to 1..5.
                    var index = int.Parse(c.SourceConnectorName.Substring($"Yes".Length));
                    relativeLeft[sink] *= index;
                    relativeLeft[sink] += 10;
                    var shift = source.Height / 5;
                    relativeTop[sink] = Math.Abs(shift) * index;
                }
                else if (c.SourceConnectorName == "Next" || c.SourceConnectorName == "Default"
                    || c.SourceConnectorName == "Yes"
                    )
                {
                    // Straight-line connectors set only the vertical offset; the sink's Left
                    // offset stays 0 or keeps any value an earlier connection set.
                    relativeTop[sink] = source.Height + VerticalGap;
                }
                else
                {
                    // Any connector name not listed aborts the whole layout, so a new connector
                    // name must be added to one of the groups above.
                    throw new Exception($"Unhandled SourceConnectorName: {c.SourceConnectorName}");
                }
            }

            // This runs after all connection offsets exist, because the branch heights read them.
            foreach (var i in designerItems)
            {
                if (i.Content.InternalName == "IfCondition"
                    && idsResultsDic.ContainsKey(i.ID)
                    && idsResultsDic[i.ID] is IfConvertResult ifResult
                    && ifResult.Results.Count() > 0 && ifResult.Else.Count() > 0
                    )
                {
                    // For an if with both branches, the else head is pushed down by the gap
                    // between the two branches' summed offsets: true 300 and false 120 add 180.
                    // The absolute value makes the push always downward.
                    var trueHeight = getHeight(ifResult.Results, relativeTop);
                    var falseHeight = getFalseHeight(ifResult.Else, relativeTop);
                    relativeTop[ifResult.Else.First().HeadItem] += Math.Abs(trueHeight - falseHeight);
                }
            }
        }

        private static int getHeight(in IEnumerable<RuleConvertResult> results, RelativePosition relativeTop)
        {
            // Sums the relative Top offsets of the branch head items and recursively adds the true
            // branch of each nested if that has both branches. These are offsets, not real item
            // heights.
            var sum = results.Sum(r => relativeTop[r.HeadItem]);
            foreach (RuleConvertResult r in results)
            {
                var ifr = r as IfConvertResult;
                if (ifr != null && ifr.Results.Count() > 0 && ifr.Else.Count() > 0)
                {
                    sum += getHeight(ifr.Results, relativeTop);
                }
            }
            return sum;
        }

        private static int getFalseHeight(in IEnumerable<RuleConvertResult> results, RelativePosition relativeTop)
        {
            // Mirrors getHeight but follows the Else branch of nested ifs.
            var sum = results.Sum(r => relativeTop[r.HeadItem]);
            foreach (RuleConvertResult r in results)
            {
                var ifr = r as IfConvertResult;
                if (ifr != null && ifr.Results.Count() > 0 && ifr.Else.Count() > 0)
                {
                    sum += getFalseHeight(ifr.Else, relativeTop);
                }
            }
            return sum;
        }

        private static void arrangeChildItemsByTop(DesignerItem item,
            in IEnumerable<Connection> connections,
            in IEnumerable<DesignerItem> designerItems,
            in RelativePosition relativeLeft, in RelativePosition relativeTop,
            in Dictionary<Guid, int> idRelativeTopDic,
            in HashSet<Guid> visitedItems
            )
        {
            // The visited set is never cleared during a walk, so an item reached by several paths
            // is placed only by the first path to reach it.
            if (visitedItems.Contains(item.ID))
            {
                return; // Запретить зацикливания
            }
            visitedItems.Add(item.ID);

            // The dictionary holds the offsets of the items on the current path from the walk root
            // down to this item, so their sum is this item's absolute Top. The entry is removed on
            // return, and the visited check prevents a duplicate key on Add.
            idRelativeTopDic.Add(item.ID, relativeTop[item]);
            var topShift = idRelativeTopDic.Values.Sum();

            // Keeping the larger value lets a lower Top from an earlier pass stand.
            setTop(item, Math.Max(item.Top, topShift));

            IEnumerable<Connection> connections2 = connections.Where(c => c.SourceID == item.ID);
            foreach (var c in connections2)
            {
                // Sinks that are not among the designer items are skipped instead of making Single
                // throw.
                if (!designerItems.Any(i => i.ID == c.SinkID))
                    continue;
                var child = designerItems.Single(i => i.ID == c.SinkID);

                arrangeChildItemsByTop(child,
                    connections,
                    designerItems,

                    relativeLeft, relativeTop, idRelativeTopDic, visitedItems
                );
            }

            idRelativeTopDic.Remove(item.ID);
        }

        private static void arrangeChildItemsByLeft(DesignerItem item,
            in IEnumerable<Connection> connections,
            in IEnumerable<DesignerItem> designerItems,
            in RelativePosition relativeLeft, in RelativePosition relativeTop,
            in Dictionary<Guid, int> idRelativeLeftDic,
            in HashSet<Guid> visitedItems
            )
        {
            if (visitedItems.Contains(item.ID))
            {
                return; // Запретить зацикливания
            }
            visitedItems.Add(item.ID);

            idRelativeLeftDic.Add(item.ID, relativeLeft[item]);
            var leftShift = idRelativeLeftDic.Values.Sum();

            // Counts the incoming connections that arrive on the "Input" connector.
            int inputs = connections
                .Where(c => c.SinkID == item.ID && c.SinkConnectorName == "Input")
                .Count();
            // With several inputs the item keeps the larger of its current Left and this path's
            // sum; with one or none the path sum replaces Left outright.
            if (inputs > 1)
            {
                setLeft(item, Math.Max(item.Left, leftShift));
            }
            else
            {
                setLeft(item, leftShift);
            }

            var itemConnections = connections.Where(c => c.SourceID == item.ID);
            foreach (var c in itemConnections)
            {
                if (!designerItems.Any(i => i.ID == c.SinkID))
                    continue;
                var child = designerItems.Single(i => i.ID == c.SinkID);

                arrangeChildItemsByLeft(child,
                    connections,
                    designerItems,

                    relativeLeft, relativeTop, idRelativeLeftDic, visitedItems
                );
            }

            idRelativeLeftDic.Remove(item.ID);
        }

        internal static void arrangeLinkedClusters(in Root root, in ConvertContext contex)
        {
            // Connection endpoints become undirected edges, so an item with no connections is in
            // no cluster and is not moved here.
            var cls = new UndirectedGraph<Guid>(root.Connections
                .Select(c => (c.SourceID, c.SinkID)))
                .Clusterization();

            if (cls.Count() > 1)
            {
                contex.AddMessageToLog(
                    $"The '{root.ProcessName} process': detected {cls.Count()} unlinked clasters.");

                contex.Cancellation.Check();

                // попробуем выстроить связанные кластеры веерно
                var startId = root.Start.HeadItem.ID;
                // First throws if no cluster contains the start item, for example when it has no
                // connections.
                var startClaster = cls.First(claster => claster.Contains(startId));
                var otherClasters = cls.Where(claster => claster != startClaster);

                IEnumerable<DesignerItem> designerItems = root.DesignerItems;
                var otherClustersItems = otherClasters
                    .Select(c => designerItems.Where(i => c.Contains(i.ID)).ToList())
                    .ToList();

                // The first other cluster starts one gap below the lowest Bottom of the start
                // cluster's items. Max throws if no designer item is in that cluster.
                int topShift = designerItems
                    .Where(i => startClaster.Contains(i.ID))
                    .Max(i => i.Bottom) + VerticalGap;

                foreach (var cluster in otherClustersItems)
                {
                    contex.Cancellation.Check();

                    // Every item in a cluster gets the same shift, which keeps the cluster's
                    // internal layout. Example: a start cluster whose lowest Bottom is 500 shifts
                    // the first other cluster down by 580.
                    cluster.ForEach(i => changeTop(in i, x => x + topShift));

                    // Last is compared by reference, which works because each cluster list is a
                    // distinct object.
                    if (cluster != otherClustersItems.Last())
                    {
                        // The next cluster goes one gap below this cluster's lowest Bottom, which
                        // already includes this cluster's shift.
                        topShift = cluster.Max(i => i.Bottom) + VerticalGap;
                    }
                }
            }
        }

        internal static void arrangeUnlinkedRootItems(in Root root, in ConvertContext contex,
            in IReadOnlyDictionary<Guid, RuleConvertResult> idsResultsDic)
        {
            int leftShift = 0;

            foreach (DesignerItem item in root.DesignerItems)
            {
                // An item counts as a root when no connection ends at it. Only items named Start
                // are exempt.
                var inputConnection = root.Connections.FirstOrDefault(c => c.SinkID == item.ID);
                if (inputConnection == null && item.Content.InternalName != "Start")
                {
                    // Лишний элемент, без входящих связей, не начало нашего графа

                    setLeft(item, ++leftShift * 800);

                    // Offsets are recomputed from scratch for every such root, the same way
                    // Arrange computes them.
                    var relativeLeft = new RelativePosition(root.DesignerItems);
                    var relativeTop = new RelativePosition(root.DesignerItems);

                    setRelativePositions(root.Connections, root.DesignerItems,
                        in relativeLeft, in relativeTop, in idsResultsDic);

                    contex.Cancellation.Check();

                    // Tops are not reset first, so this walk only lowers items whose path sum
                    // exceeds their current Top.
                    arrangeChildItemsByTop(
                        item,
                        root.Connections,
                        root.DesignerItems,
                        relativeLeft,
                        relativeTop,
                        new Dictionary<Guid, int>(),
                        new HashSet<Guid>()
                    );

                    contex.Cancellation.Check();

                    // The root's own offset is 0 because nothing leads into it, so this walk
                    // overwrites the Left set above and gives the subtree Left values summed from
                    // 0.
                    arrangeChildItemsByLeft(
                        item,
                        root.Connections,
                        root.DesignerItems,
                        relativeLeft,
                        relativeTop,
                        new Dictionary<Guid, int>(),
                        new HashSet<Guid>()
                    );

                    // Only the root item is moved back to its column. The n-th root goes to n *
                    // 800, so the second root sits at 1600.
                    setLeft(item, leftShift * 800);

                    contex.Cancellation.Check();

                    contex.AddMessageToLog(
                        $"The '{root.ProcessName}': detected unexpected root item: '{item.Content.DisplayName}'.");
                }
            }
        }
    }
}
