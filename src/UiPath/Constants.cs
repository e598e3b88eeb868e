using System.Collections.Generic;

namespace UiPathCnv.Business.UiPath
{
    internal static class Constants
    {
        /// <summary>
        /// The activity names that hold an argument's value rather than an activity of their own.
        /// </summary>
        public static class ValueTypes
        {
            /// <summary> Variable type CSharp.  </summary>
            public const string CSharp = "CSharpValue";
            /// <summary> Variable type CSharpReference. </summary>
            /// <remarks> Explaine: Need for OutArguements </remarks>
            public const string CSharpReference = nameof(CSharpReference);
            /// <summary> Variable type VisualBasic  </summary>
            public const string VBasic = "VisualBasicValue";

            /// <summary> Only UiPath.Activity.Activities.Base.CommonBase.ArgumentValue and ValueTypes(object) </summary>
            public static readonly IReadOnlyCollection<string> Types = new List<string>()
            {
                CSharp
                , CSharpReference
                , VBasic
            };
        }
    }
}
