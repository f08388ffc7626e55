using System;
using TaldeLix.Utils.Extensions;

namespace TaldeLix.Core.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Takes the text before the first " in " of the stack trace's first line and splits it on '.': "at
        /// A.B.C.Method()" gives categoryName "C" and memberName "Method()".
        /// </summary>
        public static void GetCategoryAndMemberNameFromStackTraceString(this Exception exception, out string? memberName, out string? categoryName)
        {
            categoryName = null;
            memberName = null;
            if (exception == null) return;

            // The inner exception's trace is used only when the outer exception has no stack
            // trace.
            var exceptionStackTrace = exception.StackTrace ?? exception.InnerException?.StackTrace;

            if (exceptionStackTrace.IsNullOrWhiteSpace()) return;

            var firstLineParts = exceptionStackTrace!.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)[0].Split(" in ");

            if (firstLineParts.Length == 0) return;

            var category = firstLineParts[0].Split('.');

            // Needs at least two dot-separated parts so that both a category and a member can be
            // filled.
            if (category.Length <= 1) return;

            var lastCategoryIndex = category.Length - 1;

            memberName = category[lastCategoryIndex];
            categoryName = category[lastCategoryIndex - 1];
        }
    }
}
