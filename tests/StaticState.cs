using System;
using System.Linq;
using System.Reflection;

namespace Tests
{
    /// <summary>
    /// The public static fields of the given types as they were, put back on Dispose: a task runner's run
    /// leaves its settings (account, report, database, recipients) in Valuestore and SPProduct, which the
    /// later tests of this process would otherwise read.
    /// </summary>
    public sealed class StaticState : IDisposable
    {
        readonly Tuple<FieldInfo, object>[] saved;

        public StaticState(params Type[] types)
        {
            saved = types.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(f => !f.IsInitOnly && !f.IsLiteral).Select(f => Tuple.Create(f, f.GetValue(null))).ToArray();
        }

        public void Dispose()
        {
            foreach (var field in saved)
                field.Item1.SetValue(null, field.Item2);
        }
    }
}
