/*
 * Models parsed source code as a tree of plain classes. A Namespace holds nested namespaces,
 * types, members, preprocessor data and usings. A Class holds fields, members, nested types and
 * its Inheritance. A Method holds parameters, return type, accessed variables, calls and its
 * Decisions. Every list and nested object is created by its initializer, so a fresh element has
 * empty collections rather than nulls and can be walked or added to at once.
 */
using System.Collections.Generic;

namespace TELNETRA.ZENDELIA.Model
{
    /// <summary>
    /// Every element of the code model. Source is the path of the file the element was parsed
    /// from, exactly as it was loaded.
    /// </summary>
    public abstract class Base
    {
        public string Name { get; set; }
        public string Source { get; set; }
    }

    public class Namespace : Base
    {
        /// <summary>
        /// Namespaces nest to any depth, so a walk over every class has to recurse through this
        /// list as well as through Class.Classes.
        /// </summary>
        public List<Namespace> Namespaces { get; set; } = new List<Namespace>();
        public List<Class> Classes { get; set; } = new List<Class>();
        public List<Struct> Structs { get; set; } = new List<Struct>();
        public List<Enum> Enums { get; set; } = new List<Enum>();
        public List<Interface> Interfaces { get; set; } = new List<Interface>();
        public List<Method> Methods { get; set; } = new List<Method>();
        public List<Method> FunctionDefs { get; set; } = new List<Method>();
        public List<Constructor> Constructors { get; set; } = new List<Constructor>();
        public List<Destructor> Destructors { get; set; } = new List<Destructor>();
        /// <summary>Variables declared at namespace level.</summary>
        public List<Variables> Attributes { get; set; } = new List<Variables>();
        /// <summary>
        /// Delegates are kept as Method, so a delegate's signature lives in Parameters and
        /// ReturnType.
        /// </summary>
        public List<Method> Delegates { get; set; } = new List<Method>();
        /// <summary>VB modules.</summary>
        public List<Class> Modules { get; set; } = new List<Class>();
        public List<Preprocessor> Preprocessors { get; set; } = new List<Preprocessor>();
        public List<UsingList> UsingList { get; set; } = new List<UsingList>();
    }

    public class Class : Base
    {
        public List<Variables> Fields { get; set; } = new List<Variables>();
        public List<Method> Methods { get; set; } = new List<Method>();
        public List<Constructor> Constructors { get; set; } = new List<Constructor>();
        public List<Destructor> Destructors { get; set; } = new List<Destructor>();
        public List<Method> FunctionDefs { get; set; } = new List<Method>();
        /// <summary>
        /// Never null on a new class, and an empty Inheritance gives Count 0.
        /// </summary>
        public Inheritance Inheritance { get; set; } = new Inheritance();
        public List<Class> Classes { get; set; } = new List<Class>();
        public List<Struct> Structs { get; set; } = new List<Struct>();
        public List<Enum> Enums { get; set; } = new List<Enum>();
    }

    /// <summary>
    /// Deriving from Class gives a struct every Class list, Inheritance included. It also means an
    /// is Class test or a List&lt;Class&gt; accepts structs, so test for Struct first where the two
    /// must differ.
    /// </summary>
    public class Struct : Class { }

    public class Interface : Base
    {
        public List<Variables> Fields { get; set; } = new List<Variables>();
    }

    public class Enum : Base { }

    public class Method : Base
    {
        public List<Variables> Parameters { get; set; } = new List<Variables>();
        /// <summary>Name is null for void and for constructors.</summary>
        public DataType ReturnType { get; set; } = new DataType();
        public List<Variables> AccessedVariables { get; set; } = new List<Variables>();
        public List<InvokedMethod> InvokedMethods { get; set; } = new List<InvokedMethod>();
        public Decisions Decisions { get; set; } = new Decisions();
    }

    /// <summary>
    /// As Method subtypes, constructors and destructors pass is Method tests, so code that must
    /// tell them apart tests the subtype first.
    /// </summary>
    public class Constructor : Method { }

    public class Destructor : Method { }

    /// <summary>
    /// The type of a variable or of a method's return value. Name is null while it is unresolved.
    /// </summary>
    public class DataType
    {
        public string Name { get; set; }
        public bool IsKnownType { get; set; }
        public bool IsNotUserDefined { get; set; }
        /// <summary>
        /// Derived, never stored: a new DataType has IsNotUserDefined false, so IsUserDefined is
        /// true by default, even while Name is still null.
        /// </summary>
        public bool IsUserDefined { get { return !IsNotUserDefined; } }
    }

    /// <summary>
    /// A Variables can list several of these together, such as Private, Static and Readonly for one
    /// field. Public is value 0, the default of an unset Qualifiers.
    /// </summary>
    public enum Qualifiers { Public, Private, Protected, Internal, Static, Abstract, Sealed, Virtual, Override, Readonly, Const, Extern }

    /// <summary>
    /// A declared variable (field, parameter, local) or, with IsReferenced, a use of one.
    /// </summary>
    public class Variables
    {
        public string Name { get; set; }
        public DataType Type { get; set; } = new DataType();
        /// <summary>
        /// False on a new instance, so a Variables counts as a declaration until this is set.
        /// </summary>
        public bool IsReferenced { get; set; }
        public List<Qualifiers> Qualifiers { get; set; } = new List<Qualifiers>();
    }

    /// <summary>A call: the member name, its receiver (Attribute) and its arguments.</summary>
    public class InvokedMethod
    {
        public string Name { get; set; }
        public List<Variables> Parameters { get; set; } = new List<Variables>();
        /// <summary>
        /// Starts as an empty Variables rather than null on a new instance, and its Name stays null
        /// until set.
        /// </summary>
        public Variables Attribute { get; set; } = new Variables();
    }

    public class Inheritance
    {
        public List<Class> Class { get; } = new List<Class>();
        public List<Interface> Interface { get; } = new List<Interface>();
        /// <summary>Base names as written, until the second pass resolves them.</summary>
        public List<string> UnkownInheritance { get; } = new List<string>();
        public int UnkownCount() { return UnkownInheritance.Count; }
        /// <summary>
        /// Sums all three lists: one resolved class, two interfaces and one name still unresolved
        /// give Count 4 and UnkownCount 1.
        /// </summary>
        public int Count() { return Class.Count + Interface.Count + UnkownInheritance.Count; }
    }

    /// <summary>
    /// A method's decisions, flat: nested ones stand in these lists too, with IsNested set, after
    /// the ones that are not nested.
    /// </summary>
    public class Decisions
    {
        public List<IfStatement> IfStatements { get; set; } = new List<IfStatement>();
        public List<ElseStatement> ElseStatements { get; set; } = new List<ElseStatement>();
        public List<WhileLoop> WhileLoops { get; set; } = new List<WhileLoop>();
        public List<DoWhileLoop> DoWhileLoops { get; set; } = new List<DoWhileLoop>();
        public List<ForStatement> ForStatements { get; set; } = new List<ForStatement>();
        public List<ForEachStatement> ForEachStatements { get; set; } = new List<ForEachStatement>();
        public List<SwitchStatement> SwitchStatements { get; set; } = new List<SwitchStatement>();
    }

    public class BaseDecisions
    {
        public bool IsNested { get; set; }
        /// <summary>
        /// Typed as the base class so one list can hold nested decisions of any kind; callers test
        /// the subtype to tell an if from a loop.
        /// </summary>
        public List<BaseDecisions> Nested { get; set; } = new List<BaseDecisions>();
        /// <summary>The variables of the condition.</summary>
        public List<Variables> AccessedVars { get; set; } = new List<Variables>();
    }

    public class IfStatement : BaseDecisions { }
    public class ElseStatement : BaseDecisions { }
    public class WhileLoop : BaseDecisions { }
    public class DoWhileLoop : BaseDecisions { }
    public class ForStatement : BaseDecisions { }
    public class ForEachStatement : BaseDecisions { }
    public class CatchStatements : BaseDecisions { }
    /// <summary>
    /// Case labels are held in their SwitchStatement's CaseStatements, not in a list of Decisions.
    /// </summary>
    public class CaseStatement : BaseDecisions { }

    public class SwitchStatement : BaseDecisions
    {
        public List<CaseStatement> CaseStatements { get; set; } = new List<CaseStatement>();
    }

    public class Preprocessor
    {
        public List<UsingList> Includes { get; set; } = new List<UsingList>();
        public List<Method> Macros { get; set; } = new List<Method>();
        public List<Variables> VarDefines { get; set; } = new List<Variables>();
    }

    public class UsingList
    {
        public string LibName { get; set; }
    }

    public class ConditionCount { }
}
