/*
 * Turns one C# source file into the code model. ParseSource must run first: it reads and parses
 * the file, throws on the first syntax error unless AllowErrors is set, and keeps the file name
 * and root in fields that TraverseTree then reads. TraverseTree walks namespaces and types.
 * BuildClass gathers fields, properties, methods, constructors and nested types. BuildMethod
 * records a signature, the variables a body declares and uses, its calls and its decision tree
 * through WalkDecisions and the ModelBuilder helpers. Calling ParseSource again replaces both
 * fields, so an instance serves one file at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using TELNETRA.ZENDELIA.Model;
using static TELNETRA.ZENDELIA.Roslyn.ModelBuilder;
using Enum = TELNETRA.ZENDELIA.Model.Enum;

namespace TELNETRA.ZENDELIA.Roslyn
{
    /// <summary>
    /// Parses one C# file into the code model. Names are the simple names as declared; the
    /// second pass qualifies them.
    /// </summary>
    public class RoslynCSharpParser
    {
        /// <summary>
        /// Stamped as Source on every element built, so a whole TraverseTree result carries the
        /// path given to the latest ParseSource.
        /// </summary>
        private string mFileName;
        private CompilationUnitSyntax mRoot;

        /// <summary>When false, ParseSource throws on the file's first syntax error.</summary>
        public bool AllowErrors { get; set; }

        public void ParseSource(string filename)
        {
            mFileName = filename;
            // Passing the path makes the diagnostic that CheckErrors throws name the file.
            SyntaxTree tree = CSharpSyntaxTree.ParseText(File.ReadAllText(filename), path: filename);
            CheckErrors(tree, AllowErrors);
            mRoot = tree.GetCompilationUnitRoot();
        }

        /// <summary>The file's root namespace; the file's usings stand in every namespace's UsingList.</summary>
        public Namespace TraverseTree()
        {
            Namespace root = WithSource(new Namespace(), mFileName);
            List<UsingList> usings = mRoot.Usings.Select(u => new UsingList { LibName = u.Name.ToString() }).ToList();
            AddMembers(root, mRoot.Members, usings);
            return root;
        }

        private void AddMembers(Namespace ns, IEnumerable<MemberDeclarationSyntax> members, List<UsingList> usings)
        {
            // Usings are added before the members, so each namespace lists every using in scope:
            // for "using A; namespace N { using B; }" the root gets [A] and N gets [A, B].
            ns.UsingList.AddRange(usings);
            foreach (MemberDeclarationSyntax member in members)
            {
                // Matches block and file-scoped namespaces alike; "A.B" stays one Namespace.
                // Structs and interfaces are tested before TypeDeclarationSyntax because they
                // derive from it, so that branch takes classes and records. A global statement
                // counts only when it is a local function.
                if (member is BaseNamespaceDeclarationSyntax nsSyntax)
                {
                    Namespace child = WithSource(new Namespace { Name = nsSyntax.Name.ToString() }, mFileName);
                    AddMembers(child, nsSyntax.Members, usings.Concat(nsSyntax.Usings.Select(u => new UsingList { LibName = u.Name.ToString() })).ToList());
                    ns.Namespaces.Add(child);
                }
                else if (member is StructDeclarationSyntax structSyntax)
                    ns.Structs.Add(BuildClass(new Struct(), structSyntax));
                else if (member is InterfaceDeclarationSyntax interfaceSyntax)
                    ns.Interfaces.Add(BuildInterface(interfaceSyntax));
                else if (member is TypeDeclarationSyntax classSyntax)
                    ns.Classes.Add(BuildClass(new Class(), classSyntax));
                else if (member is EnumDeclarationSyntax enumSyntax)
                    ns.Enums.Add(WithSource(new Enum { Name = enumSyntax.Identifier.ValueText }, mFileName));
                else if (member is DelegateDeclarationSyntax delegateSyntax)
                    ns.Delegates.Add(BuildMethod(new Method(), delegateSyntax.Identifier.ValueText, delegateSyntax.ParameterList, delegateSyntax.ReturnType, null));
                else if (member is GlobalStatementSyntax global && global.Statement is LocalFunctionStatementSyntax function)
                    ns.Methods.Add(BuildMethod(new Method(), function.Identifier.ValueText, function.ParameterList, function.ReturnType, (SyntaxNode)function.Body ?? function.ExpressionBody));
            }
        }

        private T BuildClass<T>(T cls, TypeDeclarationSyntax syntax) where T : Class
        {
            WithSource(cls, mFileName).Name = syntax.Identifier.ValueText;
            // The base class and the interfaces go in alike, as written and unresolved: "class A :
            // B<int>, IDisposable" adds "B<int>" and "IDisposable".
            if (syntax.BaseList != null)
                cls.Inheritance.UnkownInheritance.AddRange(syntax.BaseList.Types.Select(t => t.Type.ToString()));
            // Properties go into Fields. A member with neither a block nor an expression body,
            // such as an abstract one, keeps only its signature. Nested interfaces, events,
            // indexers and operators are skipped.
            foreach (MemberDeclarationSyntax member in syntax.Members)
            {
                // One entry per declarator, sharing type and modifiers: "private static int a, b;"
                // gives a and b, both int and built-in.
                if (member is FieldDeclarationSyntax field)
                    cls.Fields.AddRange(field.Declaration.Variables.Select(v => Declared(v.Identifier.ValueText, field.Declaration.Type.ToString(), IsBuiltIn(field.Declaration.Type), field.Modifiers.Select(m => m.ValueText))));
                else if (member is PropertyDeclarationSyntax property)
                    cls.Fields.Add(Declared(property.Identifier.ValueText, property.Type.ToString(), IsBuiltIn(property.Type), property.Modifiers.Select(m => m.ValueText)));
                else if (member is MethodDeclarationSyntax method)
                    cls.Methods.Add(BuildMethod(new Method(), method.Identifier.ValueText, method.ParameterList, method.ReturnType, (SyntaxNode)method.Body ?? method.ExpressionBody));
                else if (member is ConstructorDeclarationSyntax constructor)
                    cls.Constructors.Add(BuildMethod(new Constructor(), constructor.Identifier.ValueText, constructor.ParameterList, null, (SyntaxNode)constructor.Body ?? constructor.ExpressionBody));
                else if (member is DestructorDeclarationSyntax destructor)
                    cls.Destructors.Add(BuildMethod(new Destructor(), destructor.Identifier.ValueText, destructor.ParameterList, null, (SyntaxNode)destructor.Body ?? destructor.ExpressionBody));
                else if (member is StructDeclarationSyntax structSyntax)
                    cls.Structs.Add(BuildClass(new Struct(), structSyntax));
                else if (member is TypeDeclarationSyntax classSyntax && !(member is InterfaceDeclarationSyntax))
                    cls.Classes.Add(BuildClass(new Class(), classSyntax));
                else if (member is EnumDeclarationSyntax enumSyntax)
                    cls.Enums.Add(WithSource(new Enum { Name = enumSyntax.Identifier.ValueText }, mFileName));
            }
            return cls;
        }

        private Interface BuildInterface(InterfaceDeclarationSyntax syntax)
        {
            Interface iface = WithSource(new Interface { Name = syntax.Identifier.ValueText }, mFileName);
            // Only an interface's properties are recorded, not its methods.
            foreach (PropertyDeclarationSyntax property in syntax.Members.OfType<PropertyDeclarationSyntax>())
                iface.Fields.Add(Declared(property.Identifier.ValueText, property.Type.ToString(), IsBuiltIn(property.Type)));
            return iface;
        }

        private T BuildMethod<T>(T method, string name, ParameterListSyntax parameters, TypeSyntax returnType, SyntaxNode body) where T : Method
        {
            WithSource(method, mFileName).Name = name;
            // A parameter with no written type counts as built-in and has a null type name.
            method.Parameters.AddRange(parameters.Parameters.Select(p => Declared(p.Identifier.ValueText, p.Type?.ToString(), p.Type == null || IsBuiltIn(p.Type))));
            // With void or no return type, as for constructors, the name stays unset and counts as
            // built-in. "Task<int> F()" gives "Task<int>" and is not built-in. "int[] G()" is
            // built-in through IsBuiltIn's array case.
            if (returnType != null && !(returnType is PredefinedTypeSyntax predefined && predefined.Keyword.IsKind(SyntaxKind.VoidKeyword)))
            {
                method.ReturnType.Name = returnType.ToString();
                method.ReturnType.IsNotUserDefined = IsBuiltIn(returnType);
            }
            else
            {
                method.ReturnType.IsNotUserDefined = true;
            }
            if (body == null)
                return method;

            // DescendantNodes also enters lambdas and local functions, so their declarations count
            // as the method's own.
            foreach (VariableDeclarationSyntax declaration in body.DescendantNodes().OfType<VariableDeclarationSyntax>())
                method.AccessedVariables.AddRange(declaration.Variables.Select(v => Declared(v.Identifier.ValueText, declaration.Type.ToString(), IsBuiltIn(declaration.Type))));
            // A foreach variable is not a VariableDeclarationSyntax, so it is added here; a
            // deconstructing foreach is another node type and adds nothing.
            foreach (ForEachStatementSyntax forEach in body.DescendantNodes().OfType<ForEachStatementSyntax>())
                method.AccessedVariables.Add(Declared(forEach.Identifier.ValueText, forEach.Type.ToString(), IsBuiltIn(forEach.Type)));
            // Names are deduplicated only among references, so a name both declared and used
            // appears once as declared and once as referenced.
            method.AccessedVariables.AddRange(UsedNames(body));
            foreach (InvocationExpressionSyntax call in body.DescendantNodes().OfType<InvocationExpressionSyntax>())
            {
                // For "a.b.Save(x)" the receiver is "a.b" and the callee is "Save". For "Save(x)"
                // or "Save<int>(x)" the receiver is null. Any other callee form falls back to its
                // full text.
                string receiver = (call.Expression as MemberAccessExpressionSyntax)?.Expression.ToString();
                string callee = call.Expression is MemberAccessExpressionSyntax access ? access.Name.Identifier.ValueText
                    : call.Expression is SimpleNameSyntax simple ? simple.Identifier.ValueText : call.Expression.ToString();
                // "Log(msg, 5, a.b)" gives a reference to msg, an unnamed built-in for the literal
                // and an unnamed non-built-in for a.b.
                method.InvokedMethods.Add(Invoked(callee, receiver, call.ArgumentList.Arguments.Select(a => Argument(a.Expression))));
            }
            WalkDecisions(body, method.Decisions, null, null);
            OrderDecisions(method.Decisions);
            return method;
        }

        private static Variables Argument(ExpressionSyntax expression)
        {
            if (expression is IdentifierNameSyntax identifier)
                return Referenced(identifier.Identifier.ValueText);
            return Declared(null, null, expression is LiteralExpressionSyntax);
        }

        /// <summary>The variables a piece of code reads or writes, once each.</summary>
        private static IEnumerable<Variables> UsedNames(SyntaxNode node)
        {
            if (node == null)
                return Enumerable.Empty<Variables>();
            // Leaves out type positions, member names after a dot, the called name, argument names
            // and qualified-name parts. Each name is kept once: "if (count > max && list.Any(x =>
            // x > count))" yields count, max, list and x.
            return node.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>()
                .Where(n => !SyntaxFacts.IsInTypeOnlyContext(n)
                         && !(n.Parent is MemberAccessExpressionSyntax access && access.Name == n)
                         && !(n.Parent is InvocationExpressionSyntax)
                         && !(n.Parent is NameColonSyntax) && !(n.Parent is QualifiedNameSyntax))
                .Select(n => n.Identifier.ValueText).Distinct().Select(Referenced);
        }

        /// <summary>
        /// A child that is a decision becomes the parent of everything below it. Other nodes pass
        /// the current parent down, so a decision inside plain blocks nests under the nearest
        /// enclosing one. Nested decisions still enter the flat lists, with IsNested set.
        /// </summary>
        private void WalkDecisions(SyntaxNode node, Decisions decisions, BaseDecisions parent, SwitchStatement parentSwitch)
        {
            foreach (SyntaxNode child in node.ChildNodes())
            {
                BaseDecisions decision = null;
                // Stays the enclosing switch unless the child is itself a switch, so a decision
                // placed directly in a case reaches both the case and that switch.
                SwitchStatement childSwitch = parentSwitch;
                // An else clause is a child of its if, and "else if" is an if inside that else.
                // "if (a) {} else if (b) {}" puts both ifs in IfStatements, the else in the first
                // if's Nested and the second if in the else's Nested.
                if (child is IfStatementSyntax ifSyntax)
                    decision = Add(decisions.IfStatements, new IfStatement(), parent, parentSwitch, UsedNames(ifSyntax.Condition));
                else if (child is ElseClauseSyntax)
                    decision = Add(decisions.ElseStatements, new ElseStatement(), parent, parentSwitch, Enumerable.Empty<Variables>());
                else if (child is WhileStatementSyntax whileSyntax)
                    decision = Add(decisions.WhileLoops, new WhileLoop(), parent, parentSwitch, UsedNames(whileSyntax.Condition));
                else if (child is DoStatementSyntax doSyntax)
                    decision = Add(decisions.DoWhileLoops, new DoWhileLoop(), parent, parentSwitch, UsedNames(doSyntax.Condition));
                else if (child is ForStatementSyntax forSyntax)
                    decision = Add(decisions.ForStatements, new ForStatement(), parent, parentSwitch, UsedNames(forSyntax.Condition));
                else if (child is ForEachStatementSyntax forEachSyntax)
                    decision = Add(decisions.ForEachStatements, new ForEachStatement(), parent, parentSwitch, UsedNames(forEachSyntax.Expression));
                else if (child is SwitchStatementSyntax switchSyntax)
                    decision = childSwitch = Add(decisions.SwitchStatements, new SwitchStatement(), parent, parentSwitch, UsedNames(switchSyntax.Expression));
                else if (child is SwitchSectionSyntax && parent is SwitchStatement owner)
                {
                    // Cases skip Add: they enter only the switch's CaseStatements, with no
                    // accessed variables, no flat list and no place in the switch's Nested.
                    decision = new CaseStatement { IsNested = true };
                    owner.CaseStatements.Add((CaseStatement)decision);
                }
                else if (child is CatchClauseSyntax catchSyntax)
                    decision = Add<CatchStatements>(null, new CatchStatements(), parent, parentSwitch, UsedNames(catchSyntax.Filter));
                // The walk enters every node, lambdas included. Catches pass no flat list, so a
                // catch outside every decision is kept nowhere, though decisions inside it are
                // still marked nested.
                WalkDecisions(child, decisions, decision ?? parent, childSwitch);
            }
        }

        /// <summary>
        /// "int?", "string?" and "int[][]" count as built-in, and so does var, whatever it stands
        /// for. "List&lt;int&gt;" and "DateTime" do not.
        /// </summary>
        private static bool IsBuiltIn(TypeSyntax type)
        {
            if (type is NullableTypeSyntax nullable)
                return IsBuiltIn(nullable.ElementType);
            if (type is ArrayTypeSyntax array)
                return IsBuiltIn(array.ElementType);
            return type is PredefinedTypeSyntax || type.IsVar;
        }
    }
}
