/*
 * Turns one Visual Basic source file into the same code model the C# parser builds, through the
 * same ModelBuilder helpers. ParseSource must run before TraverseTree, which reads the root and
 * the file name that ParseSource stores. Modules are built like classes but kept in the
 * namespace's Modules list. BuildMethod receives whole blocks as bodies. WalkDecisions maps If,
 * ElseIf, Do, For, For Each, Select Case and Catch onto the C# decision kinds.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using TELNETRA.ZENDELIA.Model;
using static TELNETRA.ZENDELIA.Roslyn.ModelBuilder;
using Enum = TELNETRA.ZENDELIA.Model.Enum;

namespace TELNETRA.ZENDELIA.Roslyn
{
    /// <summary>
    /// Parses one VB file into the code model: Class, Structure, Interface, Module, Enum and
    /// Delegate; Sub New is a constructor and an overridden Finalize a destructor.
    /// </summary>
    public class RoslynVBParser
    {
        private string mFileName;
        private CompilationUnitSyntax mRoot;

        /// <summary>When false, ParseSource throws on the file's first syntax error.</summary>
        public bool AllowErrors { get; set; }

        public void ParseSource(string filename)
        {
            mFileName = filename;
            // Passing the path puts the file name in the diagnostic that CheckErrors throws.
            SyntaxTree tree = VisualBasicSyntaxTree.ParseText(File.ReadAllText(filename), path: filename);
            CheckErrors(tree, AllowErrors);
            mRoot = tree.GetCompilationUnitRoot();
        }

        /// <summary>The file's root namespace; the file's Imports stand in every namespace's UsingList.</summary>
        public Namespace TraverseTree()
        {
            Namespace root = WithSource(new Namespace(), mFileName);
            // Simple clauses, aliased ones included, become entries; XML namespace imports are
            // dropped.
            List<UsingList> imports = mRoot.Imports.SelectMany(i => i.ImportsClauses).OfType<SimpleImportsClauseSyntax>()
                .Select(i => new UsingList { LibName = i.Name.ToString() }).ToList();
            AddMembers(root, mRoot.Members, imports);
            return root;
        }

        private void AddMembers(Namespace ns, IEnumerable<StatementSyntax> members, List<UsingList> imports)
        {
            ns.UsingList.AddRange(imports);
            foreach (StatementSyntax member in members)
            {
                if (member is NamespaceBlockSyntax nsSyntax)
                {
                    Namespace child = WithSource(new Namespace { Name = nsSyntax.NamespaceStatement.Name.ToString() }, mFileName);
                    // A nested namespace gets the same list, because VB allows Imports only at the
                    // top of a file.
                    AddMembers(child, nsSyntax.Members, imports);
                    ns.Namespaces.Add(child);
                }
                else if (member is StructureBlockSyntax structSyntax)
                    ns.Structs.Add(BuildClass(new Struct(), structSyntax));
                else if (member is ClassBlockSyntax classSyntax)
                    ns.Classes.Add(BuildClass(new Class(), classSyntax));
                else if (member is ModuleBlockSyntax moduleSyntax)
                    ns.Modules.Add(BuildClass(new Class(), moduleSyntax));
                else if (member is InterfaceBlockSyntax interfaceSyntax)
                    ns.Interfaces.Add(BuildInterface(interfaceSyntax));
                else if (member is EnumBlockSyntax enumSyntax)
                    ns.Enums.Add(WithSource(new Enum { Name = enumSyntax.EnumStatement.Identifier.ValueText }, mFileName));
                else if (member is DelegateStatementSyntax delegateSyntax)
                    ns.Delegates.Add(BuildMethod(new Method(), delegateSyntax.Identifier.ValueText, delegateSyntax.ParameterList, delegateSyntax.AsClause?.Type, null));
            }
        }

        private T BuildClass<T>(T cls, TypeBlockSyntax syntax) where T : Class
        {
            WithSource(cls, mFileName).Name = syntax.BlockStatement.Identifier.ValueText;
            // Inherits types come first, then Implements types, all as written: "Inherits Base"
            // plus "Implements IDisposable, IComparable" give three entries.
            cls.Inheritance.UnkownInheritance.AddRange(syntax.Inherits.SelectMany(i => i.Types).Concat(syntax.Implements.SelectMany(i => i.Types)).Select(t => t.ToString()));
            // Sub New, Subs and Functions, fields, properties, nested structures, classes and
            // enums are recorded. A Sub or Function statement with no block, such as a
            // MustOverride one, keeps only its signature. Nested interfaces and modules, and
            // events, are skipped.
            foreach (StatementSyntax member in syntax.Members)
            {
                if (member is FieldDeclarationSyntax field)
                    cls.Fields.AddRange(Declarations(field.Declarators, field.Modifiers.Select(m => m.ValueText)));
                else if (member is PropertyStatementSyntax || member is PropertyBlockSyntax)
                {
                    // An auto property is a bare statement and an expanded one a block; both give
                    // one entry in Fields.
                    PropertyStatementSyntax property = member as PropertyStatementSyntax ?? ((PropertyBlockSyntax)member).PropertyStatement;
                    // Only a simple As clause gives a type. "Property P As New List(Of T)", or a
                    // property with no As clause, leaves the name null and counts as built-in.
                    TypeSyntax type = (property.AsClause as SimpleAsClauseSyntax)?.Type;
                    cls.Fields.Add(Declared(property.Identifier.ValueText, type?.ToString(), type == null || type is PredefinedTypeSyntax, property.Modifiers.Select(m => m.ValueText)));
                }
                else if (member is ConstructorBlockSyntax constructor)
                    cls.Constructors.Add(BuildMethod(new Constructor(), "New", constructor.SubNewStatement.ParameterList, null, constructor));
                else if (member is MethodBlockSyntax method)
                {
                    MethodStatementSyntax statement = method.SubOrFunctionStatement;
                    string name = statement.Identifier.ValueText;
                    // Finalize counts as a destructor only with Overrides; without it, it is an
                    // ordinary method.
                    if (name == "Finalize" && statement.Modifiers.Any(m => m.IsKind(SyntaxKind.OverridesKeyword)))
                        cls.Destructors.Add(BuildMethod(new Destructor(), name, statement.ParameterList, null, method));
                    else
                        cls.Methods.Add(BuildMethod(new Method(), name, statement.ParameterList, statement.AsClause?.Type, method));
                }
                else if (member is MethodStatementSyntax declaration)
                    cls.Methods.Add(BuildMethod(new Method(), declaration.Identifier.ValueText, declaration.ParameterList, declaration.AsClause?.Type, null));
                else if (member is StructureBlockSyntax structSyntax)
                    cls.Structs.Add(BuildClass(new Struct(), structSyntax));
                else if (member is ClassBlockSyntax classSyntax)
                    cls.Classes.Add(BuildClass(new Class(), classSyntax));
                else if (member is EnumBlockSyntax enumSyntax)
                    cls.Enums.Add(WithSource(new Enum { Name = enumSyntax.EnumStatement.Identifier.ValueText }, mFileName));
            }
            return cls;
        }

        private Interface BuildInterface(InterfaceBlockSyntax syntax)
        {
            Interface iface = WithSource(new Interface { Name = syntax.InterfaceStatement.Identifier.ValueText }, mFileName);
            // Only property statements are recorded, not interface Subs or Functions.
            foreach (PropertyStatementSyntax property in syntax.Members.OfType<PropertyStatementSyntax>())
            {
                TypeSyntax type = (property.AsClause as SimpleAsClauseSyntax)?.Type;
                iface.Fields.Add(Declared(property.Identifier.ValueText, type?.ToString(), type == null || type is PredefinedTypeSyntax));
            }
            return iface;
        }

        /// <summary>One variable per declared name; "Dim a, b As Integer" gives two.</summary>
        private static IEnumerable<Variables> Declarations(IEnumerable<VariableDeclaratorSyntax> declarators, IEnumerable<string> modifiers = null)
        {
            // Runs lazily, when the caller enumerates it. The type comes from a simple As clause
            // or from the created type of As New. "Dim s As New StringBuilder()" gives
            // StringBuilder, which is not built-in. "Dim n = 5" has no As clause, so its name is
            // null and it counts as built-in.
            foreach (VariableDeclaratorSyntax declarator in declarators)
            {
                TypeSyntax type = (declarator.AsClause as SimpleAsClauseSyntax)?.Type
                    ?? ((declarator.AsClause as AsNewClauseSyntax)?.NewExpression as ObjectCreationExpressionSyntax)?.Type;
                foreach (ModifiedIdentifierSyntax name in declarator.Names)
                    yield return Declared(name.Identifier.ValueText, type?.ToString(), type == null || type is PredefinedTypeSyntax, modifiers);
            }
        }

        private T BuildMethod<T>(T method, string name, ParameterListSyntax parameters, TypeSyntax returnType, SyntaxNode body) where T : Method
        {
            WithSource(method, mFileName).Name = name;
            if (parameters != null)
                foreach (ParameterSyntax parameter in parameters.Parameters)
                {
                    TypeSyntax type = parameter.AsClause?.Type;
                    // The parameter's identifier is a modified identifier, hence the double
                    // Identifier; a parameter with no As clause has a null type name and counts as
                    // built-in.
                    method.Parameters.Add(Declared(parameter.Identifier.Identifier.ValueText, type?.ToString(), type == null || type is PredefinedTypeSyntax));
                }
            method.ReturnType.Name = returnType?.ToString();
            // A Sub, or a Function with no As clause, gets a null name and counts as built-in.
            // Only a bare keyword type counts as built-in here: unlike the C# parser's IsBuiltIn,
            // "As Integer()" and "As Integer?" count as user-defined.
            method.ReturnType.IsNotUserDefined = returnType == null || returnType is PredefinedTypeSyntax;
            if (body == null)
                return method;

            // Takes declarators anywhere below, lambdas included, with no modifiers.
            method.AccessedVariables.AddRange(Declarations(body.DescendantNodes().OfType<VariableDeclaratorSyntax>()));
            method.AccessedVariables.AddRange(UsedNames(body));
            // VB writes an element access like a call, so "arr(i)" is an
            // InvocationExpressionSyntax too and is recorded as a call named arr.
            foreach (InvocationExpressionSyntax call in body.DescendantNodes().OfType<InvocationExpressionSyntax>())
            {
                MemberAccessExpressionSyntax access = call.Expression as MemberAccessExpressionSyntax;
                // For "a.b.Save(x)" the receiver is "a.b" and the callee is "Save"; a plain
                // "Save(x)" has a null receiver.
                string callee = access != null ? access.Name.Identifier.ValueText
                    : call.Expression is SimpleNameSyntax simple ? simple.Identifier.ValueText : call.Expression?.ToString();
                // Only simple arguments are kept, so an omitted one, as in "F(a, , b)", adds
                // nothing; with no argument list the call records no arguments.
                IEnumerable<Variables> arguments = call.ArgumentList == null ? Enumerable.Empty<Variables>()
                    : call.ArgumentList.Arguments.OfType<SimpleArgumentSyntax>().Select(a => Argument(a.Expression));
                method.InvokedMethods.Add(Invoked(callee, access?.Expression?.ToString(), arguments));
            }
            WalkDecisions(body, method.Decisions, null, null);
            OrderDecisions(method.Decisions);
            return method;
        }

        private static Variables Argument(ExpressionSyntax expression)
        {
            // A literal becomes an unnamed built-in and any other expression but a bare identifier
            // an unnamed non-built-in.
            if (expression is IdentifierNameSyntax identifier)
                return Referenced(identifier.Identifier.ValueText);
            return Declared(null, null, expression is LiteralExpressionSyntax);
        }

        /// <summary>The variables a piece of code reads or writes, once each.</summary>
        private static IEnumerable<Variables> UsedNames(SyntaxNode node)
        {
            if (node == null)
                return Enumerable.Empty<Variables>();
            // Leaves out type positions, member names after a dot, the called name, qualified-name
            // parts and named-argument names. Each name is kept once: "If total > limit AndAlso
            // items.Contains(x)" yields total, limit, items and x.
            return node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                .Where(n => !SyntaxFacts.IsInTypeOnlyContext(n)
                         && !(n.Parent is MemberAccessExpressionSyntax access && access.Name == n)
                         && !(n.Parent is InvocationExpressionSyntax call && call.Expression == n)
                         && !(n.Parent is QualifiedNameSyntax) && !(n.Parent is NameColonEqualsSyntax))
                .Select(n => n.Identifier.ValueText).Distinct().Select(Referenced);
        }

        /// <summary>
        /// A decision becomes the parent of what lies below it, and other nodes pass the current
        /// parent down. For loops read only the To value: "For i = 0 To n" records n, not i.
        /// </summary>
        private void WalkDecisions(SyntaxNode node, Decisions decisions, BaseDecisions parent, SwitchStatement parentSwitch)
        {
            foreach (SyntaxNode child in node.ChildNodes())
            {
                BaseDecisions decision = null;
                // Replaced only when the child is itself a Select Case, so a decision placed
                // directly in a case reaches both the case and that Select.
                SwitchStatement childSwitch = parentSwitch;
                // ElseIf and Else blocks are children of the If block. So "If a Then … ElseIf b
                // Then … Else … End If" gives two IfStatements, with the second and an
                // ElseStatement both nested under the first. A Do with its condition on the Do
                // line ("Do While x") counts as a while loop, and that check must stay before the
                // general Do one. "Do … Loop Until done" is a do-while reading done, and a bare
                // "Do … Loop" reads nothing.
                if (child is MultiLineIfBlockSyntax ifBlock)
                    decision = Add(decisions.IfStatements, new IfStatement(), parent, parentSwitch, UsedNames(ifBlock.IfStatement.Condition));
                else if (child is SingleLineIfStatementSyntax singleIf)
                    decision = Add(decisions.IfStatements, new IfStatement(), parent, parentSwitch, UsedNames(singleIf.Condition));
                else if (child is ElseIfBlockSyntax elseIf)
                    decision = Add(decisions.IfStatements, new IfStatement(), parent, parentSwitch, UsedNames(elseIf.ElseIfStatement.Condition));
                else if (child is ElseBlockSyntax || child is SingleLineElseClauseSyntax)
                    decision = Add(decisions.ElseStatements, new ElseStatement(), parent, parentSwitch, Enumerable.Empty<Variables>());
                else if (child is WhileBlockSyntax whileBlock)
                    decision = Add(decisions.WhileLoops, new WhileLoop(), parent, parentSwitch, UsedNames(whileBlock.WhileStatement.Condition));
                else if (child is DoLoopBlockSyntax doBlock && doBlock.DoStatement.WhileOrUntilClause != null)
                    decision = Add(decisions.WhileLoops, new WhileLoop(), parent, parentSwitch, UsedNames(doBlock.DoStatement.WhileOrUntilClause.Condition));
                else if (child is DoLoopBlockSyntax loopBlock)
                    decision = Add(decisions.DoWhileLoops, new DoWhileLoop(), parent, parentSwitch, UsedNames(loopBlock.LoopStatement.WhileOrUntilClause?.Condition));
                else if (child is ForBlockSyntax forBlock)
                    decision = Add(decisions.ForStatements, new ForStatement(), parent, parentSwitch, UsedNames(forBlock.ForStatement.ToValue));
                else if (child is ForEachBlockSyntax forEachBlock)
                    decision = Add(decisions.ForEachStatements, new ForEachStatement(), parent, parentSwitch, UsedNames(forEachBlock.ForEachStatement.Expression));
                else if (child is SelectBlockSyntax selectBlock)
                    decision = childSwitch = Add(decisions.SwitchStatements, new SwitchStatement(), parent, parentSwitch, UsedNames(selectBlock.SelectStatement.Expression));
                else if (child is CaseBlockSyntax && parent is SwitchStatement owner)
                {
                    // Case Else is a case block too. Cases get no accessed variables and stay out
                    // of the flat lists and the Select's Nested.
                    decision = new CaseStatement { IsNested = true };
                    owner.CaseStatements.Add((CaseStatement)decision);
                }
                else if (child is CatchBlockSyntax catchBlock)
                    decision = Add<CatchStatements>(null, new CatchStatements(), parent, parentSwitch, UsedNames(catchBlock.CatchStatement.WhenClause?.Filter));
                // Catches pass no flat list, so a catch outside every decision is kept nowhere,
                // while decisions inside it are still marked nested.
                WalkDecisions(child, decisions, decision ?? parent, childSwitch);
            }
        }
    }
}
