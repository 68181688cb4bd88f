using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using TELNETRA.ZENDELIA.Model;

namespace TELNETRA.ZENDELIA.Roslyn
{
    /// <summary>
    /// What the C# and the VB parser build alike: variables, qualifiers and the flat decision
    /// lists of a method.
    /// </summary>
    internal static class ModelBuilder
    {
        /// <summary>Throws the first syntax error of the file unless errors are allowed.</summary>
        internal static void CheckErrors(SyntaxTree tree, bool allowErrors)
        {
            if (allowErrors)
                return;
            Diagnostic error = tree.GetDiagnostics().FirstOrDefault(d => d.Severity == DiagnosticSeverity.Error);
            if (error != null)
                throw new InvalidDataException(error.ToString());
        }

        /// <summary>A declaration: its type as written; built-in types need no resolving.</summary>
        internal static Variables Declared(string name, string typeName, bool builtIn, IEnumerable<string> modifiers = null)
        {
            Variables variable = new Variables { Name = name };
            variable.Type.Name = typeName;
            variable.Type.IsNotUserDefined = builtIn;
            foreach (string modifier in modifiers ?? Enumerable.Empty<string>())
            {
                Qualifiers qualifier;
                if (System.Enum.TryParse(modifier, true, out qualifier))
                    variable.Qualifiers.Add(qualifier);
            }
            return variable;
        }

        /// <summary>A use of a name; the second pass finds its type from the declaration.</summary>
        internal static Variables Referenced(string name)
        {
            return new Variables { Name = name, IsReferenced = true };
        }

        /// <summary>A call: its member name, its receiver (null name when there is none) and its arguments.</summary>
        internal static InvokedMethod Invoked(string name, string receiver, IEnumerable<Variables> arguments)
        {
            InvokedMethod invoked = new InvokedMethod { Name = name };
            invoked.Attribute.Name = receiver;
            invoked.Parameters.AddRange(arguments);
            return invoked;
        }

        /// <summary>
        /// Adds a decision to its method's flat list and, when it stands inside another decision,
        /// to that one's Nested (and to the switch's too when it stands in a case).
        /// </summary>
        internal static T Add<T>(List<T> flat, T decision, BaseDecisions parent, SwitchStatement parentSwitch, IEnumerable<Variables> accessed) where T : BaseDecisions
        {
            decision.AccessedVars.AddRange(accessed);
            flat?.Add(decision);
            if (parent != null)
            {
                decision.IsNested = true;
                parent.Nested.Add(decision);
                if (parent is CaseStatement && parentSwitch != null)
                    parentSwitch.Nested.Add(decision);
            }
            return decision;
        }

        /// <summary>Puts the decisions that are not nested before the nested ones, keeping their order.</summary>
        internal static void OrderDecisions(Decisions decisions)
        {
            decisions.IfStatements = decisions.IfStatements.OrderBy(d => d.IsNested).ToList();
            decisions.ElseStatements = decisions.ElseStatements.OrderBy(d => d.IsNested).ToList();
            decisions.WhileLoops = decisions.WhileLoops.OrderBy(d => d.IsNested).ToList();
            decisions.DoWhileLoops = decisions.DoWhileLoops.OrderBy(d => d.IsNested).ToList();
            decisions.ForStatements = decisions.ForStatements.OrderBy(d => d.IsNested).ToList();
            decisions.ForEachStatements = decisions.ForEachStatements.OrderBy(d => d.IsNested).ToList();
            decisions.SwitchStatements = decisions.SwitchStatements.OrderBy(d => d.IsNested).ToList();
        }

        /// <summary>Sets the file path as Source on every element of the tree.</summary>
        internal static T WithSource<T>(T element, string source) where T : Base
        {
            element.Source = source;
            return element;
        }
    }
}
