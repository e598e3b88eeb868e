/*
 * Models a runtime options block whose eleven values mirror the JSON sample above, with each
 * property named exactly as its key. The constructor assigns every value once. The init-only
 * properties then stay fixed except through with-expressions, and Deconstruct returns all eleven
 * in constructor order.
 */
using System.Collections.Generic;

#nullable enable

namespace UiPathCnv.Business.UiPath.Models
{
    // {"autoDispose":false,"netFrameworkLazyLoading":false,"isPausable":false,"isAttended":false,"requiresUserInteraction":true,"supportsPersistence":false,"excludedLoggedData":["System.Data.DataSet","System.Data.DataTable","System.Data.DataRow"],"executionType":"Workflow","readyForPiP":false,"startsInPiP":false,"mustRestoreAllDependencies":false}
    internal record RuntimeOptions
    {
        /// <summary>
        /// The parameters are positional and mostly bool, so two literal flags passed in swapped
        /// order still compile. Named arguments keep each value tied to its property.
        /// </summary>
        public RuntimeOptions(bool autoDispose, bool netFrameworkLazyLoading, bool isPausable, bool isAttended, bool requiresUserInteraction, bool supportsPersistence, IEnumerable<string> excludedLoggedData, string executionType, bool readyForPiP, bool startsInPiP, bool mustRestoreAllDependencies)
        {
            this.autoDispose = autoDispose;
            this.netFrameworkLazyLoading = netFrameworkLazyLoading;
            this.isPausable = isPausable;
            this.isAttended = isAttended;
            this.requiresUserInteraction = requiresUserInteraction;
            this.supportsPersistence = supportsPersistence;
            this.excludedLoggedData = excludedLoggedData;
            this.executionType = executionType;
            this.readyForPiP = readyForPiP;
            this.startsInPiP = startsInPiP;
            this.mustRestoreAllDependencies = mustRestoreAllDependencies;
        }

        public bool autoDispose { get; init; }
        public bool netFrameworkLazyLoading { get; init; }
        public bool isPausable { get; init; }
        public bool isAttended { get; init; }
        public bool requiresUserInteraction { get; init; }
        public bool supportsPersistence { get; init; }
        /// <summary>
        /// Record equality compares this sequence with its own Equals, which for arrays and lists
        /// means the same instance. Two records holding equal-looking lists are unequal unless they
        /// share the collection.
        /// </summary>
        public IEnumerable<string> excludedLoggedData { get; init; }
        /// <summary>
        /// Kept as free text. The sample value is Workflow, and nothing here limits it to known
        /// kinds.
        /// </summary>
        public string executionType { get; init; }
        public bool readyForPiP { get; init; }
        public bool startsInPiP { get; init; }
        public bool mustRestoreAllDependencies { get; init; }

        /// <summary>
        /// The out parameters follow the constructor order, so a positional pattern binds each
        /// variable by position, not by name.
        /// </summary>
        public void Deconstruct(out bool autoDispose, out bool netFrameworkLazyLoading, out bool isPausable, out bool isAttended, out bool requiresUserInteraction, out bool supportsPersistence, out IEnumerable<string> excludedLoggedData, out string executionType, out bool readyForPiP, out bool startsInPiP, out bool mustRestoreAllDependencies)
        {
            autoDispose = this.autoDispose;
            netFrameworkLazyLoading = this.netFrameworkLazyLoading;
            isPausable = this.isPausable;
            isAttended = this.isAttended;
            requiresUserInteraction = this.requiresUserInteraction;
            supportsPersistence = this.supportsPersistence;
            excludedLoggedData = this.excludedLoggedData;
            executionType = this.executionType;
            readyForPiP = this.readyForPiP;
            startsInPiP = this.startsInPiP;
            mustRestoreAllDependencies = this.mustRestoreAllDependencies;
        }
    }
}
