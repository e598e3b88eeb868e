using Helpers;

namespace UiPathCnv.Business.ConvertRules
{
    internal abstract class Rule<T> : RuleBase where T : IConvertRule
    {
        public static string Id
        {
            get
            {
                var suffix = "Rule";
                // Uses typeof(T) rather than GetType(), so the Id, which is T's name with the Rule
                // suffix trimmed, is available without an instance.
                return typeof(T).Name.TrimEnd(ref suffix, 1);
            }
        }

        protected void _checkIsRuleMatched(in UiPath.Models.XBlock xBlock)
        {
            var isMatched = IsMatch(xBlock);
            // The exception is built before the check and is only used by Should.True when the
            // block does not match.
            Exception exception = new ArgumentException($"Block '{xBlock.ActivityName}' is not matched in '{typeof(T).Name}' rule.");
            Should.True(ref isMatched, ref exception);
        }

        public sealed override RuleConvertResult Convert(UiPath.Models.XBlock xBlock, ConvertContext contex, in OptionalContext options)
        {
            try
            {
                contex.Cancellation.Check();
                var result = _convert(xBlock, contex, in options);
                if (result is not EmptyConvertResult)
                {
                    // Update statistic
                    contex.Statistics.Add(result is ToDoConvertResult tdRule ? tdRule.XBlock : xBlock, result.Status);
                }
                return result;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                contex.Statistics.Add(xBlock, Sherpa.ConvertStatusEm.Exception);

                var msg = $"{(xBlock.IdRef is null ? "" : xBlock.IdRef + ":" + Environment.NewLine)}  {exc})";
                contex.AddMessageToLog.Invoke(msg + Environment.NewLine);
                return ToDoConvertResult.CreateWhenConvertException(in xBlock, in contex, options.ParentResult, in msg);
            }
        }
    }
}
