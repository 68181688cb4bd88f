using TELNETRA.ZENDELIA.API;
using TELNETRA.ZENDELIA.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for SelectMethod.xaml
    /// </summary>
    public partial class SelectMethod : Window
    {
        /// <summary>
		/// This method is used to enable the show complexity model.
		/// Bug was found in this model when a single method with overloaded
		/// author's were displayed, the model was opened by the mouse
		/// both for selecting an author and for a novel method(s).
		/// If not set back to true the model won't open on a single method
		/// or for a novel highlighted method (compared to the stat file)
		/// </summary>
		public bool CanShow;
        
        /// <summary>
        /// This collects the methods that match calcName, and the dialog's list binds to it.
        /// </summary>
        List<Method> mMethods = new List<Method>();
        private Events mEvents = Events.Instance;

        public SelectMethod()
        {
            InitializeComponent();
            // The dialog subscribes to the shared ShowGraph event at construction and fills itself
            // when that event fires.
            mEvents.ShowGraph += new ShowGraphHandler(showGraphEvent);

            CanShow = true;
        }

        private void showGraphEvent(string calcName, RoutedEventArgs e)
        {
            TELNETRA.ZENDELIA.API.Control control = TELNETRA.ZENDELIA.API.Control.Instance();
            Operations operations = new Operations();
            bool breakOut;

            // Each top-level namespace gets a fresh breakOut, so a later namespace can add more
            // matches. Finding exactly one match opens its graph at once.
            foreach (TELNETRA.ZENDELIA.Model.Namespace ns in operations.CodeStruct)
            {
                breakOut = false;
                iterateNS(ns, calcName, ref breakOut);

                if (mMethods.Count == 1)
                {
                    //If there's only 1 method name, open that graph
                    if (mEvents.ShowComplexity != null)
                    {
                        mEvents.ShowComplexity(mMethods[0], new RoutedEventArgs());
                        this.Close();
                        // CanShow is set false only after the single-match graph has opened and
                        // this window has closed.
                        CanShow = false;
                        return;
                    }
                }
            }

            // The list is bound only when there is at least one match, so with no match it keeps
            // its earlier binding.
            if (mMethods.Count > 0)
                methodList.DataContext = mMethods;
        }

        /// <summary>
        /// If the namespace name itself matches, all of its direct methods are taken and nothing
        /// nested is searched. Otherwise the search stops at the first method whose name matches.
        /// Classes, structs, modules and child namespaces are searched in that order until breakOut is set.
        /// </summary>
        private void iterateNS(Namespace ns, string calcName, ref bool breakOut)
        {
            if (ns.Name == calcName)
            {
                mMethods.AddRange(ns.Methods);
                breakOut = true;
            }
            else
            {
                foreach (Method method in ns.Methods)
                {
                    if (method.Name == calcName)
                    {
                        mMethods.Add(method);
                        breakOut = true;
                        return;
                    }

                }

                foreach (TELNETRA.ZENDELIA.Model.Class cls in ns.Classes)
                {
                    if (breakOut)
                        break;

                    iterateClass(cls, calcName, ref breakOut);
                }

                foreach (TELNETRA.ZENDELIA.Model.Struct str in ns.Structs)
                {
                    if (breakOut)
                        break;
                    iterateStruct(str, calcName, ref breakOut);
                }

                foreach (TELNETRA.ZENDELIA.Model.Class module in ns.Modules)
                {
                    if (breakOut)
                        break;
                    iterateClass(module, calcName, ref breakOut);
                }

                foreach (Namespace nspace in ns.Namespaces)
                {
                    if (breakOut)
                        break;

                    iterateNS(nspace, calcName, ref breakOut);
                }
            }
        }

        /// <summary>
        /// This uses the same rules as iterateNS for a class and its nested classes and structs.
        /// </summary>
        private void iterateClass(TELNETRA.ZENDELIA.Model.Class cls, string calcName, ref bool breakOut)
        {
            if (cls.Name == calcName)
            {
                mMethods.AddRange(cls.Methods);
                breakOut = true;
            }
            else
            {
                foreach (Method method in cls.Methods)
                {
                    if (method.Name == calcName)
                    {
                        mMethods.Add(method);
                        breakOut = true;
                        return;
                    }
                }

                foreach (TELNETRA.ZENDELIA.Model.Class clss in cls.Classes)
                {
                    if (breakOut)
                        break;

                    iterateClass(clss, calcName, ref breakOut);
                }

                foreach (TELNETRA.ZENDELIA.Model.Struct sct in cls.Structs)
                {
                    if (breakOut)
                        break;
                    iterateStruct(sct, calcName, ref breakOut);
                }
            }
        }

        /// <summary>
        /// This uses the same rules for a struct, except nested structs are searched before nested
        /// classes.
        /// </summary>
        private void iterateStruct(TELNETRA.ZENDELIA.Model.Struct sct, string calcName, ref bool breakOut)
        {
            if (sct.Name == calcName)
            {
                mMethods.AddRange(sct.Methods);
                breakOut = true;
            }
            else
            {
                foreach (Method method in sct.Methods)
                {
                    if (method.Name == calcName)
                    {
                        mMethods.Add(method);
                        breakOut = true;
                        return;
                    }
                }

                foreach (TELNETRA.ZENDELIA.Model.Struct str in sct.Structs)
                {
                    if (breakOut)
                        break;

                    iterateStruct(str, calcName, ref breakOut);
                }

                foreach (TELNETRA.ZENDELIA.Model.Class cls in sct.Classes)
                {
                    if (breakOut)
                        break;
                    iterateClass(cls, calcName, ref breakOut);
                }
            }
        }

        private void methodList_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Graph Selected is enabled only while a method is selected.
            if (methodList.SelectedIndex >= 0)
            {
                btnGraphSelected.IsEnabled = true;
            }
            else
                btnGraphSelected.IsEnabled = false;
        }

        private void btnGraphSelected_Click_1(object sender, RoutedEventArgs e)
        {
            // The window stays open when nothing handles ShowComplexity.
            if (mEvents.ShowComplexity != null)
            {
                mEvents.ShowComplexity(methodList.SelectedItem as Method, new RoutedEventArgs());
                this.Close();
            }
        }

        private void btnCancel_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
