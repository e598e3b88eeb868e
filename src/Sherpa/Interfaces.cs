/*
 * Declares the contracts of the conversion pipeline. A convertor turns a UiPath project into
 * Sherpa projects, or only gathers statistics from it. A linker and a positions arranger place
 * converted results into a diagram root. Statistics collectors receive activities one at a time.
 */
using System.Collections.Generic;

using UiPathCnv.Business.ConvertRules;
using UiPathCnv.Business.UiPath.Models;

using Helpers;

using SherpaCore.Models;

namespace UiPathCnv.Business.Sherpa
{
    public interface IConvertor
    {
        /// <returns> Error convert. If no error return null. </returns>
        ConvertResult Convert(in string uiPathProjectFile, in string sherpaProjectsFolder, in ConvertSettings settings,
            in System.Action<string> addMessageToLog, in ICancellationCheck cancellation, in IProgessCallback progessCallback, in IConvertStatistics statistics);

        /// <summary>
        /// Unlike Convert, this takes no output folder, settings or progress callback; it only
        /// passes activities to the given statistics collector.
        /// </summary>
        void CollectStatistics(in string uiPathProjectFile, in System.Action<string> addMessageToLog, in ICancellationCheck cancellation, IStatistics statistics);
    }

    public interface IPositionsArranger
    {
        void ArrangeEmptyProject(in DesignerItem start, in DesignerItem stop);
        /// <summary>
        /// Results are keyed by Guid, so the arranger can find the converted result for a given id.
        /// </summary>
        void Arrange(in Root root, in ConvertContext contex, in IReadOnlyDictionary<System.Guid, RuleConvertResult> idsResultsDic);
    }

    public interface ILinker
    {
        void Link(Root root, in RuleConvertResult convertResult, in ConvertContext contex, in IPositionsArranger arranger);
    }

    public interface IStatistics
    {
        void Add(in string processName, in XBlock xBlock);
    }
    public interface IConvertStatistics
    {
        /// <summary>
        /// These are exposed as read-only dictionaries, so callers can change entries only through
        /// Add.
        /// </summary>
        IReadOnlyDictionary<string, int> TotalActivitiesDic { get; }
        IReadOnlyDictionary<string, int> ConvertedActivitiesDic { get; }
        IReadOnlyDictionary<string, int> UnconvertedActivitiesDic { get; }
        IReadOnlyDictionary<string, int> HalfConvertedActivitiesDic { get; }
        void Add(in XBlock xBlock, in ConvertStatusEm status);
    }

}
