/*
 * Carries the library design options: a flag and a sequence of JSON objects for private workflows.
 * Both are stored by reference, and Deconstruct returns them in constructor order.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

#nullable enable

namespace UiPathCnv.Business.UiPath.Models
{
    internal record LibraryOptions
    {
        public LibraryOptions(bool includeOriginalXaml, IEnumerable<JObject> privateWorkflows)
        {
            this.includeOriginalXaml = includeOriginalXaml;
            this.privateWorkflows = privateWorkflows;
        }

        public bool includeOriginalXaml { get; init; }
        /// <summary>
        /// A with-expression copies this reference rather than the sequence, so the original and
        /// the copy share one collection.
        /// </summary>
        public IEnumerable<JObject> privateWorkflows { get; init; }

        public void Deconstruct(out bool includeOriginalXaml, out IEnumerable<JObject> privateWorkflows)
        {
            includeOriginalXaml = this.includeOriginalXaml;
            privateWorkflows = this.privateWorkflows;
        }
    }
}
