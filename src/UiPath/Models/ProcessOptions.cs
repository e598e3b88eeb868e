/*
 * Wraps the ignored-file strings for process options. The expression-bodied constructor stores the
 * sequence by reference, and Deconstruct returns it.
 */
using System.Collections.Generic;

#nullable enable

namespace UiPathCnv.Business.UiPath.Models
{
    internal record ProcessOptions
    {
        public ProcessOptions(IEnumerable<string> ignoredFiles)
            => this.ignoredFiles = ignoredFiles;

        public IEnumerable<string> ignoredFiles { get; init; }

        public void Deconstruct(out IEnumerable<string> ignoredFiles)
        {
            ignoredFiles = this.ignoredFiles;
        }
    }
}
