/*
 * Draws the decision structure of one Method as a tree of WPF shapes and lines on the csGraph
 * canvas. ViewComplexity estimates a canvas size with setMaxWidth and setMaxHeight. It then calls
 * transverseForConditions, which draws a signature header and passes each family of top-level
 * decisions to a drawMaster method. That method works out a spread and calls the matching
 * drawIndividual method, which draws one shape, pushes an anchor pair per child onto a stack and
 * recurses through drawNested or drawSwitchNested, where each child pops its anchor. Cursor,
 * stacks and per-tier counts live in the static GraphData class; pairs go on x first and come off
 * y first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;
using System.Xaml;
using TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay;
using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.ZENDELIA.Model;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public partial class GraphView : TELNETRAUserControl
    {
        /// <summary>
        /// Largest width and height estimates seen so far. ViewComplexity only ever raises them,
        /// and drawNewLine uses them as the canvas minimum size and to pick the centre column.
        /// </summary>
        private GraphViewSize mGraphViewSize;
        /// <summary>
        /// Source of the label text and image that are copied onto the closed-state ribbon button.
        /// </summary>
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private Events mEvents = Events.Instance;
        /// <summary>
        /// While true, the next transverseForConditions call clears the canvas and draws the
        /// signature header first; drawNewLine sets it back to false.
        /// </summary>
        private bool newLine = true;

        public GraphView()
        {
            this.InitializeComponent();
            this.mGraphViewSize = new GraphViewSize();
            // GraphData is static, so constructing any GraphView resets the grid unit to 10 and
            // zeroes the child counters for every view that shares it. Every shape size, connector
            // length and tier gap is a multiple of offset.
            GraphView.GraphData.offset = 10;
            GraphView.GraphData.maxChildren = 0;
            GraphView.GraphData.maxTierChildren = 0;
            GraphView.GraphData.totalChildren = 0;
            Events mEvents = Events.Instance;
            // The handler is attached to the object returned by Events.Instance; each
            // ShowComplexity raised on it redraws this view for the event's sender.
            mEvents.ShowComplexity += new RoutedEventHandler(ShowComplexityEvent);

            this.Name = "GraphView";
            this.CleanName = "Graph View";
            this.LeftSide = false;
            // The closed-state ribbon button is built once, when the view is constructed.
            this.ClosedRibbonButton = SetClosedRibbonButton();
        }

        private void ShowComplexityEvent(object sender, RoutedEventArgs e)
        {
            // The sender is expected to be the Method to draw. For anything else, as yields null,
            // and ViewComplexity reads item.Decisions without a null check.
            ViewComplexity(sender as Method);
        }

        /// <summary>
        /// Builds the ribbon button that represents this view when it is closed. Its text and image
        /// come from the shared RibbonButtons, and its press is wired to CloseButtonPressed.
        /// </summary>
        private ClosedRibbonButton SetClosedRibbonButton()
        {
            ClosedRibbonButton closeButton = new ClosedRibbonButton();
            closeButton.Text = mRibbonButtons.btnClosedGVLbl.Text;
            closeButton.Image = mRibbonButtons.btnClosedGVImage.Source;
            closeButton.Name = "btnGraphClosed";
            closeButton.ButtonPress += new ButtonPressHandler(CloseButtonPressed);
            return closeButton;
        }

        private void CloseButtonPressed(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Redraws the graph for item from scratch. The canvas size is estimated before any drawing
        /// because drawNewLine needs it to pick the centre column, and newLine is set so the canvas
        /// is cleared first.
        /// </summary>
        public void ViewComplexity(Method item)
        {
            this.newLine = true;
            // startX and startY record the canvas's laid-out size on the first call that sees a
            // non-zero value and are kept after that. Before layout, ActualWidth is 0, so the
            // capture is tried again on the next call.
            if (GraphView.GraphData.startX == 0)
            {
                GraphView.GraphData.startX = this.csGraph.ActualWidth;
            }
            if (GraphView.GraphData.startY == 0)
            {
                GraphView.GraphData.startY = this.csGraph.ActualHeight;
            }

            Operations op = new Operations();

            double xWidth = 0;
            double yHeight = 0;

            // Both estimates come only from the shape of the decision trees, not from measured
            // content. setMaxHeight leaves tierChildren empty, and the drawMaster methods rebuild
            // it for each statement.
            xWidth = this.setMaxWidth(item);
            yHeight = this.setMaxHeight(item);

            // The stored size only grows, so a small tree drawn after a large one keeps the larger
            // canvas minimum.
            if (xWidth > this.mGraphViewSize.Width)
            {
                this.mGraphViewSize.Width = xWidth;
            }
            if (yHeight > this.mGraphViewSize.Height)
            {
                this.mGraphViewSize.Height = yHeight;
            }

            this.newLine = true;
            transverseForConditions(item);
        }

        /// <summary>
        /// Draws one method: the header if needed, then the top-level statements of each family in
        /// a fixed order (if, do-while, for, while, foreach, switch). Each family continues down
        /// from wherever the previous one left GraphData.yLoc. Else and catch entries are not drawn
        /// at this level; they appear as children through drawNested and drawSwitchNested.
        /// </summary>
        private void transverseForConditions(Method item)
        {
            if (this.newLine)
            { drawNewLine(item); }

            // A family is drawn only when it has entries, so an empty family leaves the cursor
            // where it is.
            if (item.Decisions.IfStatements.Count > 0)
            { drawMasterIfStatement(item.Decisions.IfStatements); }

            if (item.Decisions.DoWhileLoops.Count > 0)
            { drawMasterDoWhileLoop(item.Decisions.DoWhileLoops); }

            if (item.Decisions.ForStatements.Count > 0)
            { drawMasterForStatement(item.Decisions.ForStatements); }

            if (item.Decisions.WhileLoops.Count > 0)
            { drawMasterWhileLoop(item.Decisions.WhileLoops); }

            if (item.Decisions.ForEachStatements.Count > 0)
            { drawMasterForEachStatement(item.Decisions.ForEachStatements); }

            if (item.Decisions.SwitchStatements.Count > 0)
            { drawMasterSwitchStatement(item.Decisions.SwitchStatements); }

            // Scrolls only when the centre column lies more than twice the start width from the
            // left edge. The target places that column half a start width into the view. Example:
            // scrollOff 500 and startX 200 give 250 > 200, so the view scrolls to 500 - 100 = 400.
            if ((GraphView.GraphData.scrollOff / 2) > GraphView.GraphData.startX)
            {
                graphScroll.ScrollToHorizontalOffset(GraphView.GraphData.scrollOff - (GraphView.GraphData.startX / 2));
            }
            
        }

        /// <summary>
        /// Resets the canvas and draws the method signature centred at the top, with a short black
        /// stub under it. It leaves GraphData.xLoc on the centre column and GraphData.yLoc just
        /// under the stub, where the first top-level shape goes.
        /// </summary>
        private void drawNewLine(Method item)
        {
            // Each call redraws the whole graph, so every shape from the previous method is
            // removed here.
            csGraph.Children.Clear();
            // In WPF a MinWidth or MinHeight larger than Width or Height wins, so the canvas takes
            // the start size unless the tree estimate is bigger.
            csGraph.MinHeight = mGraphViewSize.Height;
            csGraph.MinWidth = mGraphViewSize.Width;
            csGraph.Width = GraphView.GraphData.startX;
            csGraph.Height = GraphView.GraphData.startY;


            TextBlock methodName = new TextBlock();
            methodName.Text = item.Name + "(";
            // p counts parameters so the last one gets no trailing comma. Parameters a and b of
            // types T and U give Name(T a, U b), and no parameters give Name().
            int p = 0;
            foreach (Variables v in item.Parameters)
            {
                p++;
                if (p >= item.Parameters.Count)
                {
                    methodName.Text += v.Type.Name + " " + v.Name;
                }
                else
                {
                    methodName.Text += v.Type.Name + " " + v.Name + ", ";
                }
            }
            methodName.Text += ")";
            methodName.Foreground = new SolidColorBrush(Colors.LightGreen);
            // This first placement uses the previous cursor; the text is moved once its measured
            // width is known.
            Canvas.SetLeft(methodName, GraphView.GraphData.xLoc);
            Canvas.SetTop(methodName, GraphView.GraphData.yLoc);
            csGraph.Children.Add(methodName);
            // Measure fills DesiredSize, which the centring below needs before the element has
            // been through a layout pass.
            methodName.Measure(csGraph.RenderSize);
            double textWidth = methodName.DesiredSize.Width;
            double textHeight = methodName.DesiredSize.Height;


            // The centre column is half the wider of the estimated width and the canvas width.
            // When the two are equal, neither branch runs, and xLoc and scrollOff keep their
            // values from the previous draw. Example: an estimate of 600 and a canvas of 400 put
            // the column at 300.
            if (mGraphViewSize.Width > csGraph.Width)
            {
                GraphView.GraphData.xLoc = mGraphViewSize.Width / 2;
                GraphView.GraphData.scrollOff = GraphView.GraphData.xLoc;
            }
            else if (mGraphViewSize.Width < csGraph.Width)
            {
                GraphView.GraphData.xLoc = csGraph.Width / 2;
                GraphView.GraphData.scrollOff = GraphView.GraphData.xLoc;
            }
                
            GraphView.GraphData.yLoc = 0;

            // The left edge is the centre minus half the text width: a centre of 300 and text 80
            // wide give a left edge of 260.
            textWidth /= 2;
            textWidth = GraphView.GraphData.xLoc - textWidth;
            Canvas.SetLeft(methodName, textWidth);
            Canvas.SetTop(methodName, GraphView.GraphData.yLoc);

            GraphView.GraphData.yLoc += textHeight;

            // A stub one offset long runs from under the signature down to where the first shape
            // starts.
            Line line = new Line();
            line.X1 = GraphView.GraphData.xLoc;
            line.X2 = GraphView.GraphData.xLoc;
            line.Y1 = GraphView.GraphData.yLoc;
            line.Y2 = GraphView.GraphData.yLoc + GraphView.GraphData.offset;
            line.StrokeThickness = 1;
            line.Stroke = Brushes.Black;
            csGraph.Children.Add(line);

            GraphView.GraphData.yLoc += GraphView.GraphData.offset;

            newLine = false;
        }

        /// <summary>
        /// Draws a three-part connector from a parent anchor down to a child: a short drop of
        /// offset, a horizontal run, then another drop of offset. Siblings fan out by index i: 0
        /// stays centred, odd indices go right and even ones go left. With offset 10 and spread
        /// 1, i = 1 ends at x + 10, i = 2 at x - 10, i = 3 at x + 20 and i = 4 at x - 20. The end
        /// point is pushed onto lineLocList for the caller to pop.
        /// </summary>
        private void drawLine(double xLoc, double yLoc, int i, int tier, double spread)
        {
            double offset = Convert.ToDouble(GraphView.GraphData.offset);
            Line linepart1 = new Line();
            linepart1.X1 = xLoc;
            linepart1.X2 = xLoc;
            linepart1.Y1 = yLoc;
            linepart1.Y2 = yLoc + offset;
            linepart1.StrokeThickness = 1;
            linepart1.Stroke = Brushes.BurlyWood;
            csGraph.Children.Add(linepart1);
            // The horizontal run starts one offset below the parent anchor.
            yLoc += offset;

            Line linepart2 = new Line();
            linepart2.X1 = xLoc;
            linepart2.Y1 = yLoc;
            double endX = 0.0;

            double s = Convert.ToDouble(i);

            // tierChildren must already hold an entry for tier, or the index throws; the
            // drawMaster methods fill it with setTierChildren before any child is drawn. A zero
            // slot is raised to 1.
            if (GraphView.GraphData.tierChildren[tier] == 0)
            {
                GraphView.GraphData.tierChildren[tier] = 1;
            }

            // drawNested passes totalMoreThan1, which is 0 for a child with no branching
            // descendant. Using 1 instead stops every sibling from ending on the same x.
            if(spread == 0)
            {
                spread = 1;
            }

            if (i % 2 == 0)
            {
                if(i == 0)
                {
                    linepart2.X2 = xLoc;
                    endX = xLoc;
                }
                else if (i != 0)
                {
                    linepart2.X2 = xLoc - ((0.5*s) * spread*offset);
                    endX = xLoc - ((0.5 * s) * spread * offset);
                }
            }

            if (i % 2 == 1)
            {
                linepart2.X2 = xLoc + ((0.5 * (s+1)) * spread * offset);
                endX = xLoc + ((0.5 * (s+1)) * spread * offset);
            }

            linepart2.Y2 = yLoc;
            linepart2.StrokeThickness = 1;
            linepart2.Stroke = Brushes.BurlyWood;
            csGraph.Children.Add(linepart2);

            Line linepart3 = new Line();
            linepart3.X1 = endX;
            linepart3.Y1 = yLoc;
            linepart3.X2 = endX;
            linepart3.Y2 = yLoc + offset;
            linepart3.StrokeThickness = 1;
            linepart3.Stroke = Brushes.BurlyWood;
            csGraph.Children.Add(linepart3);

            // Pushed x then y. The caller pops y then x with getLineLoc straight away, so each
            // pair is gone before the next shape is drawn.
            GraphView.GraphData.lineLocList.Add(endX);
            GraphView.GraphData.lineLocList.Add(yLoc + offset);
        }

        /// <summary>
        /// Draws each top-level if in turn. For one with children, it rebuilds tierChildren and
        /// sets spread to half of its direct children plus all deeper descendants. Example: an if
        /// with two children, the first of which has three children, gives (2 + 3 + 0) / 2 = 2.5
        /// and tierChildren [2, 3, 0].
        /// </summary>
        private void drawMasterIfStatement(List<IfStatement> IfStatements)
        {
            double spread;
            foreach (IfStatement i in IfStatements)
            {
                // spread starts as the number of direct children; totalScalar adds the deeper
                // levels below.
                spread = Convert.ToDouble(i.Nested.Count);

                // A nested entry is drawn under its parent, so it is passed over here and the
                // entries after it are still drawn at this level.
                if (i.IsNested is true)
                {
                    continue;
                }

                if(i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    // Tier 0 is this statement's own child count; setTierChildren then fills one
                    // slot per deeper level with the widest child count found there.
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach(BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                // A top-level if takes its place from the cursor and draws no connector, so this
                // spread is not applied to it; its children compute their own spread in
                // drawNested.
                drawIndividualIfStatement(i, false, 0, 0, spread);
                // Moves the cursor below the whole subtree: one offset per tier, plus one. With
                // offset 10 and tierChildren [2, 3, 0], yLoc grows by 40. For an if without
                // children, tierChildren is not rebuilt here, so the count left by the previous
                // statement is used; right after setMaxHeight that count is 0, which gives one
                // offset.
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers()+1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// Places the if shape at one of three origins. A child of a switch case takes its anchor
        /// from locList, a child of any other shape takes it from nestedLocList, and a top-level
        /// statement uses the shared cursor. For the nested cases, a connector is drawn first, and
        /// the shape sits at the connector's end.
        /// </summary>
        private void drawIndividualIfStatement(IfStatement ifStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (ifStatement.IsNested is true && isSwitchNested is true)
            {
                // Pairs were pushed x then y, so y comes off first.
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                // drawLine pushes the connector's end point, which is popped straight back and
                // becomes the apex of the triangle.
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (ifStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if(ifStatement.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }
                
            Polygon ifShape = new Polygon();
            ifShape.Stroke = Brushes.Black;
            ifShape.Fill = Brushes.IndianRed;
            ifShape.StrokeThickness = 1;
            ifShape.HorizontalAlignment = HorizontalAlignment.Left;
            ifShape.VerticalAlignment = VerticalAlignment.Center;
            // A triangle with its apex at the anchor and a base one offset wide and one offset
            // lower. offset is an int, so offset / 2 truncates. With offset 10 and anchor (300,
            // 40), the points are (300, 40), (295, 50) and (305, 50).
            Point p1 = new Point(xLoc, yLoc);
            Point p2 = new Point(xLoc - GraphView.GraphData.offset / 2, yLoc + GraphView.GraphData.offset);
            Point p3 = new Point(xLoc + GraphView.GraphData.offset / 2, yLoc + GraphView.GraphData.offset);
            PointCollection polygonPoints = new PointCollection();
            polygonPoints.Add(p1);
            polygonPoints.Add(p2);
            polygonPoints.Add(p3);
            ifShape.Points = polygonPoints;
            csGraph.Children.Add(ifShape);

            if(ifStatement.Nested.Count > 0)
            {
                // One identical pair per child, at the middle of the base. Each child pops one
                // pair, and its own children use up theirs before the next sibling pops, so the
                // stack balances when every child type pops exactly one pair.
                int numAdded = ifStatement.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            // maxChildren is reset before the children; drawNested recomputes it for each child's
            // subtree.
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in ifStatement.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        /// <summary>
        /// Identical to drawMasterIfStatement, except that each top-level do-while loop goes to
        /// drawIndividualDoWhileLoop.
        /// </summary>
        private void drawMasterDoWhileLoop(List<DoWhileLoop> DoWhileLoops)
        {
            double spread;
            foreach (DoWhileLoop i in DoWhileLoops)
            {
                spread = Convert.ToDouble(i.Nested.Count);

                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualDoWhileLoop(i, false, 0, 0, spread);
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers()+1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// Uses the same three anchor rules and the same per-child pushes as
        /// drawIndividualIfStatement, with a circle as the shape.
        /// </summary>
        private void drawIndividualDoWhileLoop(DoWhileLoop doWhileLoop, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (doWhileLoop.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (doWhileLoop.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (doWhileLoop.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            // A circle one offset across. Its left edge is half an offset left of the anchor, so
            // it is centred on x, with its top at the anchor and its bottom at y + offset, where
            // its children are anchored.
            Ellipse dowhileShape = new Ellipse();
            dowhileShape.Stroke = Brushes.Black;
            dowhileShape.Fill = Brushes.YellowGreen;
            dowhileShape.StrokeThickness = 1;
            dowhileShape.Width = GraphView.GraphData.offset;
            dowhileShape.Height = GraphView.GraphData.offset;
            csGraph.Children.Add(dowhileShape);
            Canvas.SetTop(dowhileShape, yLoc);
            Canvas.SetLeft(dowhileShape, xLoc - (GraphView.GraphData.offset / 2));


            if (doWhileLoop.Nested.Count > 0)
            {
                int numAdded = doWhileLoop.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in doWhileLoop.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        /// <summary>
        /// Identical to drawMasterIfStatement, except that each top-level while loop goes to
        /// drawIndividualWhileLoop.
        /// </summary>
        private void drawMasterWhileLoop(List<WhileLoop> WhileLoops)
        {
            double spread;
            foreach (WhileLoop i in WhileLoops)
            {
                spread = Convert.ToDouble(i.Nested.Count);

                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualWhileLoop(i, false, 0, 0, spread);
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers()+1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// The same placement and child stacking as drawIndividualDoWhileLoop; only the fill colour
        /// differs.
        /// </summary>
        private void drawIndividualWhileLoop(WhileLoop whileLoop, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (whileLoop.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (whileLoop.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (whileLoop.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            Ellipse whileShape = new Ellipse();
            whileShape.Stroke = Brushes.Black;
            whileShape.Fill = Brushes.LightGoldenrodYellow;
            whileShape.StrokeThickness = 1;
            whileShape.Width = GraphView.GraphData.offset;
            whileShape.Height = GraphView.GraphData.offset;
            csGraph.Children.Add(whileShape);
            Canvas.SetTop(whileShape, yLoc);
            Canvas.SetLeft(whileShape, xLoc - (GraphView.GraphData.offset / 2));


            if (whileLoop.Nested.Count > 0)
            {
                int numAdded = whileLoop.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in whileLoop.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        /// <summary>
        /// Identical to drawMasterIfStatement, except that each top-level for statement goes to
        /// drawIndividualForStatement.
        /// </summary>
        private void drawMasterForStatement(List<ForStatement> ForStatements)
        {
            double spread;
            foreach (ForStatement i in ForStatements)
            {
                spread = Convert.ToDouble(i.Nested.Count);

                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualForStatement(i, false, 0, 0, spread);
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers()+1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// The same placement and child stacking as drawIndividualWhileLoop, with the circle filled
        /// dark blue.
        /// </summary>
        private void drawIndividualForStatement(ForStatement forStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (forStatement.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (forStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();

                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (forStatement.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            Ellipse forShape = new Ellipse();
            forShape.Stroke = Brushes.Black;
            forShape.Fill = Brushes.DarkBlue;
            forShape.StrokeThickness = 1;
            forShape.Width = GraphView.GraphData.offset;
            forShape.Height = GraphView.GraphData.offset;
            csGraph.Children.Add(forShape);
            Canvas.SetTop(forShape, yLoc);
            Canvas.SetLeft(forShape, xLoc - (GraphView.GraphData.offset / 2));


            if (forStatement.Nested.Count > 0)
            {
                int numAdded = forStatement.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in forStatement.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        /// <summary>
        /// Like the other drawMaster methods, with two differences. tierChildren is reset to the
        /// switch's own child count before the IsNested check, so skipped nested switches reset it
        /// too. The cursor also moves further down to clear the slanted case lines.
        /// </summary>
        private void drawMasterSwitchStatement(List<SwitchStatement> SwitchStatements)
        {
            double spread;
            foreach (SwitchStatement i in SwitchStatements)
            {
                // The spread is sized from the switch's Nested entries, not from the number of
                // CaseStatements.
                spread = Convert.ToDouble(i.Nested.Count);
                GraphView.GraphData.tierChildren.Clear();
                GraphView.GraphData.tierChildren.Add(spread);
                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualSwitchStatement(i, false, 0, 0, spread);
                // With offset 10 and one tier, this adds 10 * 2 + 30 = 50, on top of the one
                // offset that drawIndividualSwitchStatement adds itself.
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers()+1) + 3 * GraphView.GraphData.offset;
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// Draws one slanted line per case, fanned out from the switch point. Even cases step left
        /// and odd cases step right, each by spread * offset per step. Nested switches use their
        /// anchor directly and draw no connector. Each case pushes one end point onto locList for
        /// each of its nested children, and drawSwitchNested pops them.
        /// </summary>
        private void drawIndividualSwitchStatement(SwitchStatement switchStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            int sib = 0;
            double offsetL = 0;
            double offsetR = 0;
            double xLoc = 0;
            double yLoc = 0;
            double offset = Convert.ToDouble(GraphView.GraphData.offset);
            double csWidth = this.mGraphViewSize.Width;
            double csHeight = this.mGraphViewSize.Height;

            // A zero spread would put every case line on the same x.
            if(spread == 0)
            {
                spread = 1;
            }

            // absoluteVar starts one step to the right, so the first even case, after its
            // decrement, lands at 0 and hangs straight down. With spread 1 and offset 10, cases
            // 0 to 3 end at x + 0, x + 10, x - 10 and x + 20.
            double absoluteVar = spread * offset;

            if (switchStatement.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
            }
            else if (switchStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
            }
            else if (switchStatement.IsNested is false)
            {
                yLoc = GraphView.GraphData.yLoc;
                xLoc = GraphView.GraphData.xLoc;
            }

            // Cases are drawn in order, with each case's nested children drawn right after its own
            // line. The pairs a case pushes onto locList are therefore all popped before the next
            // case pushes.
            foreach (CaseStatement cs in switchStatement.CaseStatements)
            {

                    
                if (sib % 2 == 0)
                {
                    absoluteVar -= spread * offset;
                    Line caseLine = new Line();
                    caseLine.Stroke = System.Windows.Media.Brushes.Black;
                    caseLine.StrokeThickness = 1;
                    caseLine.HorizontalAlignment = HorizontalAlignment.Left;
                    caseLine.VerticalAlignment = VerticalAlignment.Center;
                    caseLine.Y1 = yLoc;
                    caseLine.X1 = xLoc;
                    caseLine.X2 = xLoc + absoluteVar;
                    // Every case line drops two offsets, so all case ends lie on one row.
                    caseLine.Y2 = yLoc + 2 * offset;
                    csGraph.Children.Add(caseLine);
                    sib++;

                    // One pair per nested child goes at the end of the case line; drawSwitchNested
                    // pops these through locList.
                    if (cs.Nested.Count > 0)
                    {
                        int numAdded = cs.Nested.Count;
                        while (numAdded > 0)
                        {
                            numAdded--;
                            GraphView.GraphData.locList.Add(xLoc + absoluteVar);
                            GraphView.GraphData.locList.Add(yLoc + 2 * offset);
                        }
                    }
                }
                else if (sib % 2 == 1)
                {
                    // Odd cases keep their own running total, offsetL. With spread 1.5 and offset
                    // 10, case 1 ends 15 to the right and case 3 ends 30 to the right.
                    offsetL += (spread) * offset;
                    Line caseLine = new Line();
                    caseLine.Stroke = System.Windows.Media.Brushes.Black;
                    caseLine.StrokeThickness = 1;
                    caseLine.HorizontalAlignment = HorizontalAlignment.Left;
                    caseLine.VerticalAlignment = VerticalAlignment.Center;
                    caseLine.X1 = xLoc;
                    caseLine.Y1 = yLoc;
                    caseLine.X2 = xLoc + offsetL;
                    caseLine.Y2 = yLoc + 2 * offset;
                    csGraph.Children.Add(caseLine);
                    sib++;

                    if (cs.Nested.Count > 0)
                    {
                        int numAdded = cs.Nested.Count;
                        while (numAdded > 0)
                        {
                            numAdded--;
                            GraphView.GraphData.locList.Add(xLoc + offsetL);
                            GraphView.GraphData.locList.Add(yLoc + 2 * offset);
                        }
                    }
                }

                // Each child is drawn with its index among this case's children, so the sibling
                // fan-out restarts at 0 for every case.
                int bdSib = 0;
                GraphView.GraphData.maxChildren = 0;
                foreach (BaseDecisions bd in cs.Nested)
                        {
                            drawSwitchNested(bd, bdSib, tier + 1);
                            bdSib++;
                        }
            }

            // This also runs for nested switches, so the shared cursor moves while a parent
            // subtree is still being drawn.
            GraphView.GraphData.yLoc += GraphView.GraphData.offset;
        }

        /// <summary>
        /// Identical to drawMasterIfStatement, except that each top-level foreach goes to
        /// drawIndividualForEachStatement.
        /// </summary>
        private void drawMasterForEachStatement(List<ForEachStatement> ForEachStatements)
        {
            double spread;
            foreach (ForEachStatement i in ForEachStatements)
            {
                spread = Convert.ToDouble(i.Nested.Count);

                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualForEachStatement(i, false, 0, 0, spread);
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers() + 1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        /// <summary>
        /// The same placement and child stacking as drawIndividualWhileLoop, with a cornflower-blue
        /// circle.
        /// </summary>
        private void drawIndividualForEachStatement(ForEachStatement forEachStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (forEachStatement.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (forEachStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (forEachStatement.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            Ellipse forEachShape = new Ellipse();
            forEachShape.Stroke = Brushes.Black;
            forEachShape.Fill = Brushes.CornflowerBlue;
            forEachShape.StrokeThickness = 1;
            forEachShape.Width = GraphView.GraphData.offset;
            forEachShape.Height = GraphView.GraphData.offset;
            csGraph.Children.Add(forEachShape);
            Canvas.SetTop(forEachShape, yLoc);
            Canvas.SetLeft(forEachShape, xLoc - (GraphView.GraphData.offset / 2));


            if (forEachStatement.Nested.Count > 0)
            {
                int numAdded = forEachStatement.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in forEachStatement.Nested)
            {
                drawNested(bd, bdSib, tier+1);
                bdSib++;
            }
        }

        /// <summary>
        /// The same sizing and cursor movement as drawMasterIfStatement, applied to else entries.
        /// </summary>
        private void drawMasterElseStatement(List<ElseStatement> ElseStatements)
        {
            double spread;
            foreach (ElseStatement i in ElseStatements)
            {
                spread = Convert.ToDouble(i.Nested.Count);

                if (i.IsNested is true)
                {
                    continue;
                }

                if (i.Nested.Count > 0)
                {
                    GraphView.GraphData.maxChildren = i.Nested.Count;
                    GraphView.GraphData.tierChildren.Clear();
                    GraphView.GraphData.tierChildren.Add(spread);
                    foreach (BaseDecisions bd in i.Nested)
                    {
                        findMaxChildren(bd);
                        setTierChildren(bd, 1);
                        spread += totalScalar(bd);
                    }
                    setMaxTiers();
                    spread = spread / 2;
                }
                drawIndividualElseStatement(i, false, 0, 0, spread);
                GraphView.GraphData.yLoc += GraphView.GraphData.offset * (totalTiers() + 1);
                GraphView.GraphData.maxChildren = 0;
            }
        }

        private void drawIndividualElseStatement(ElseStatement elseStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (elseStatement.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (elseStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (elseStatement.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            // Five points: the anchor, then the corners of a square one offset wide whose top edge
            // passes through the anchor, so it draws as a square centred under x. Here 0.5 *
            // offset is floating point, so an odd offset is not truncated as it is in the if
            // triangle.
            Polygon elseShape = new Polygon();
            elseShape.Stroke = Brushes.Black;
            elseShape.Fill = Brushes.Purple;
            elseShape.StrokeThickness = 1;
            elseShape.HorizontalAlignment = HorizontalAlignment.Left;
            elseShape.VerticalAlignment = VerticalAlignment.Center;
            Point p1 = new Point(xLoc, yLoc);
            Point p2 = new Point(xLoc - (0.5 * GraphView.GraphData.offset), yLoc);
            Point p3 = new Point(xLoc - (0.5 * GraphView.GraphData.offset), yLoc + GraphView.GraphData.offset);
            Point p4 = new Point(xLoc + (0.5 * GraphView.GraphData.offset), yLoc + GraphView.GraphData.offset);
            Point p5 = new Point(xLoc + (0.5 * GraphView.GraphData.offset), yLoc);
            PointCollection polygonPoints = new PointCollection();
            polygonPoints.Add(p1);
            polygonPoints.Add(p2);
            polygonPoints.Add(p3);
            polygonPoints.Add(p4);
            polygonPoints.Add(p5);
            elseShape.Points = polygonPoints;
            csGraph.Children.Add(elseShape);

            if (elseStatement.Nested.Count > 0)
            {
                int numAdded = elseStatement.Nested.Count;
                while (numAdded > 0)
                {
                    numAdded--;
                    GraphView.GraphData.nestedLocList.Add(xLoc);
                    GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
                }
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in elseStatement.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        private void drawMasterCatchStatement(List<CatchStatements> CatchStatements)
        {

        }

        /// <summary>
        /// The same placement rules as drawIndividualIfStatement, drawn as a square offset wide.
        /// </summary>
        private void drawIndividualCatchStatement(CatchStatements catchStatement, bool isSwitchNested, int sibS, int tier, double spread)
        {
            double xLoc = 0;
            double yLoc = 0;
            if (catchStatement.IsNested is true && isSwitchNested is true)
            {
                yLoc = getLocFromList();
                xLoc = getLocFromList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (catchStatement.IsNested is true && isSwitchNested is false)
            {
                yLoc = getLocFromNestedList();
                xLoc = getLocFromNestedList();
                drawLine(xLoc, yLoc, sibS, tier, spread);
                yLoc = getLineLoc();
                xLoc = getLineLoc();
            }
            else if (catchStatement.IsNested is false)
            {
                xLoc = GraphView.GraphData.xLoc;
                yLoc = GraphView.GraphData.yLoc;
            }

            // A square one offset wide, centred on x, with its top at the anchor.
            Rectangle catchShape = new Rectangle();
            catchShape.Stroke = Brushes.Black;
            catchShape.Fill = Brushes.Orange;
            catchShape.StrokeThickness = 1;
            catchShape.Width = GraphView.GraphData.offset;
            catchShape.Height = GraphView.GraphData.offset;
            csGraph.Children.Add(catchShape);
            Canvas.SetTop(catchShape, yLoc);
            Canvas.SetLeft(catchShape, xLoc - (GraphView.GraphData.offset / 2));

            // There is no count check here; with no children the loop body does not run, which
            // gives the same result as the other shapes.
            int numAdded = catchStatement.Nested.Count;
            while (numAdded > 0)
            {
                numAdded--;
                GraphView.GraphData.nestedLocList.Add(xLoc);
                GraphView.GraphData.nestedLocList.Add(yLoc + GraphView.GraphData.offset);
            }

            int bdSib = 0;
            GraphView.GraphData.maxChildren = 0;
            foreach (BaseDecisions bd in catchStatement.Nested)
            {
                drawNested(bd, bdSib, tier + 1);
                bdSib++;
            }
        }

        /// <summary>
        /// Dispatches a child decision drawn under a non-switch parent, whose anchor comes from
        /// nestedLocList. Its spread factor comes from totalMoreThan1, so single-child chains add no
        /// width. The checks are separate ifs, not else-if, so a type matching several would be
        /// drawn several times.
        /// </summary>
        private void drawNested(BaseDecisions bd, int bdSib, int tier)
        {
            // maxChildren is recomputed for this child's subtree alone.
            GraphView.GraphData.maxChildren = 0;
            findMaxChildren(bd);
            // Example: a child whose only child has three children gets spread 3; a plain chain
            // gets 0, which drawLine raises to 1.
            double spread = totalMoreThan1(bd);

            if (bd is IfStatement)
            { drawIndividualIfStatement(bd as IfStatement, false, bdSib, tier, spread); }

            if (bd is DoWhileLoop)
            { drawIndividualDoWhileLoop(bd as DoWhileLoop, false, bdSib, tier, spread); }

            if (bd is WhileLoop)
            { drawIndividualWhileLoop(bd as WhileLoop, false, bdSib, tier, spread); }

            if (bd is ForStatement)
            { drawIndividualForStatement(bd as ForStatement, false, bdSib, tier, spread); }

            if (bd is SwitchStatement)
            { drawIndividualSwitchStatement(bd as SwitchStatement, false, bdSib, tier, spread); }

            if (bd is ForEachStatement)
            { drawIndividualForEachStatement(bd as ForEachStatement, false, bdSib, tier, spread); }

            if (bd is ElseStatement)
            { drawIndividualElseStatement(bd as ElseStatement, false, bdSib, tier, spread); }

            if (bd is CatchStatements)
            { drawIndividualCatchStatement(bd as CatchStatements, false, bdSib, tier, spread); }
        }

        /// <summary>
        /// The same dispatch as drawNested, for children of switch cases. Passing true makes each
        /// shape pop its anchor from locList rather than nestedLocList.
        /// </summary>
        private void drawSwitchNested(BaseDecisions bd, int bdSib, int tier)
        {
            GraphView.GraphData.maxChildren = 0;
            findMaxChildren(bd);
            double spread = totalMoreThan1(bd);

            if (bd is IfStatement)
            { drawIndividualIfStatement(bd as IfStatement, true, bdSib, tier, spread); }

            if (bd is DoWhileLoop)
            { drawIndividualDoWhileLoop(bd as DoWhileLoop, true, bdSib, tier, spread); }

            if (bd is WhileLoop)
            { drawIndividualWhileLoop(bd as WhileLoop, true, bdSib, tier, spread); }

            if (bd is ForStatement)
            { drawIndividualForStatement(bd as ForStatement, true, bdSib, tier, spread); }

            if (bd is SwitchStatement)
            { drawIndividualSwitchStatement(bd as SwitchStatement, true, bdSib, tier, spread); }

            if (bd is ForEachStatement)
            { drawIndividualForEachStatement(bd as ForEachStatement, true, bdSib, tier, spread); }

            if (bd is ElseStatement)
            { drawIndividualElseStatement(bd as ElseStatement, true, bdSib, tier, spread); }

            if (bd is CatchStatements)
            { drawIndividualCatchStatement(bd as CatchStatements, true, bdSib, tier, spread); }
        }

        /// <summary>
        /// Pops the last value from locList, the anchor stack filled by switch cases. Pushes go x
        /// then y, so callers take y first. With an empty list the index is -1 and the indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private double getLocFromList()
        {
            double returnVal = 0;
            int index = GraphView.GraphData.locList.Count - 1;
            returnVal = GraphView.GraphData.locList[index];
            GraphView.GraphData.locList.RemoveAt(index);
            return returnVal;
        }

        /// <summary>
        /// Pops the last value from nestedLocList, the stack of parent anchor points pushed by the loop,
        /// if and else shapes. Pushes go x then y, so callers take y first and x second. Each
        /// parent pushes one pair per nested child, so every child drawn consumes exactly one pair.
        /// </summary>
        private double getLocFromNestedList()
        {
            double returnVal = 0;
            int index = GraphView.GraphData.nestedLocList.Count - 1;
            returnVal = GraphView.GraphData.nestedLocList[index];
            GraphView.GraphData.nestedLocList.RemoveAt(index);
            return returnVal;
        }

        /// <summary>
        /// Pops the last value from lineLocList, where drawLine leaves its end point; the first pop
        /// yields y. An empty list makes the indexer throw.
        /// </summary>
        private double getLineLoc()
        {
            double returnVal = 0;
            int index = GraphView.GraphData.lineLocList.Count - 1;
            returnVal = GraphView.GraphData.lineLocList[index];
            GraphView.GraphData.lineLocList.RemoveAt(index);
            return returnVal;
        }

        /// <summary>
        /// Raises maxChildren to the largest Nested.Count anywhere in bd's subtree, bd included. It
        /// never lowers the value, so callers zero it first to get the figure for this subtree
        /// alone. Example: bd with two children, one of which has four, leaves 4.
        /// </summary>
        private void findMaxChildren(BaseDecisions bd)
        {
            if (bd.Nested.Count > GraphView.GraphData.maxChildren)
            {
                GraphView.GraphData.maxChildren = bd.Nested.Count;
            }
            foreach (BaseDecisions bsl in bd.Nested)
            {
                findMaxChildren(bsl);
            }
        }

        /// <summary>
        /// Records, for each depth i below a statement, the widest Nested.Count of any node at that
        /// depth, adding one slot per new depth. One Add is enough because the caller has already
        /// created slot i - 1, which is why callers put tier 0 in first. Leaves also open a slot,
        /// holding 0, so the final Count is the deepest node's depth plus one.
        /// </summary>
        private void setTierChildren(BaseDecisions bd, int i)
        {
            if (GraphView.GraphData.tierChildren.Count < i + 1)
            {
                GraphView.GraphData.tierChildren.Add(0);
            }
            // The slot only rises, so the widest node at each depth wins across all siblings and
            // across every statement merged into the list.
            if (bd.Nested.Count > GraphView.GraphData.tierChildren[i])
            {
                GraphView.GraphData.tierChildren[i] = Convert.ToDouble(bd.Nested.Count);
            }
            foreach (BaseDecisions b in bd.Nested)
            {
                setTierChildren(b, i + 1);
            }
        }

        /// <summary>
        /// Raises maxTierChildren to the largest value in tierChildren, scanning from the last slot
        /// to the first. It only raises the value, so the result also covers earlier trees unless
        /// the property is reset; the constructor sets it to 0.
        /// </summary>
        private void setMaxTierChildren()
        {
            int tiers = GraphView.GraphData.tierChildren.Count;
            int i = 0;
            while(i < tiers)
            {
                tiers--;
                if (GraphView.GraphData.tierChildren[tiers] > GraphView.GraphData.maxTierChildren)
                {
                    GraphView.GraphData.maxTierChildren = GraphView.GraphData.tierChildren[tiers];
                }
            }
        }

        private void setMaxTiers()
        {
        }

        /// <summary>
        /// Returns the largest tierChildren value from slot tier to the end. Example: [2, 3, 0]
        /// gives 3 for tier 1 and 0 for tier 2. tier must be a valid index, or the first read
        /// throws.
        /// </summary>
        private double getMaxTiers(int tier)
        {
            double maxROr = 0;
            maxROr = GraphView.GraphData.tierChildren[tier];
            int i = GraphView.GraphData.tierChildren.Count;
            while(i > tier)
            {
                i--;
                if (GraphView.GraphData.tierChildren[i] > maxROr)
                {
                    maxROr = GraphView.GraphData.tierChildren[i];
                }
            }

            return maxROr;
        }

        /// <summary>
        /// Starts from the slot at tier and adds, for each following slot, its value times the one
        /// before it. Example: [2, 3, 0] from tier 0 gives 2 + 3 * 2 + 0 * 3 = 8. The parameter is
        /// advanced as the loop index; the caller's value is unaffected.
        /// </summary>
        private double totalMultiplier(int tier)
        {
            double spread = GraphView.GraphData.tierChildren[tier];
            int lenVar = GraphView.GraphData.tierChildren.Count;
            lenVar -= 1;
            while (tier < lenVar)
            {
                spread += GraphView.GraphData.tierChildren[(tier + 1)] * GraphView.GraphData.tierChildren[tier];
                tier++;
            }
            return spread;
        }

        /// <summary>
        /// Counts every descendant of bd, but not bd itself: each node adds its direct child count
        /// and recurses. A node with three leaf children gives 3, and a leaf gives 0.
        /// </summary>
        private double totalScalar(BaseDecisions bd)
        {
            double totalAdd = Convert.ToDouble(bd.Nested.Count);
            foreach (BaseDecisions b in bd.Nested)
            {
                totalAdd += totalScalar(b);
            }
            return totalAdd;
        }

        /// <summary>
        /// Like totalScalar, but a node's children are counted only when it has more than one, so
        /// single-child links add nothing. A node whose only child has two children gives 2, and a
        /// chain gives 0.
        /// </summary>
        private double totalMoreThan1(BaseDecisions bd)
        {
            double totalAdd = 0;
            if (bd.Nested.Count > 1)
            {
                totalAdd += Convert.ToDouble(bd.Nested.Count);
            }
            foreach (BaseDecisions b in bd.Nested)
            {
                totalAdd += totalMoreThan1(b);
            }
            return totalAdd;
        }

        /// <summary>
        /// The number of slots in tierChildren, which after setTierChildren is the deepest depth
        /// plus one. The drawMaster methods use it to move the cursor below a subtree.
        /// </summary>
        private double totalTiers()
        {
            double totalNum = Convert.ToDouble(GraphView.GraphData.tierChildren.Count);

            return totalNum;
        }

        /// <summary>
        /// Estimates the canvas width from the largest descendant count of any top-level statement,
        /// across the six families in the order transverseForConditions draws them. tempTotal
        /// carries that maximum from one family to the next.
        /// </summary>
        private double setMaxWidth(Method item)
        {
            double maxReturn = 0;
            double tempTotal = 0;
            GraphView.GraphData.totalChildren = 0;

            if (item.Decisions.IfStatements.Count > 0)
            {
                foreach (IfStatement i in item.Decisions.IfStatements)
                {
                    // totalChildren is set only for top-level entries. A nested entry compares the
                    // value left by the previous top-level entry, or 0 after a family ends, so it
                    // cannot raise tempTotal.
                    if (i.IsNested is false)
                    {
                        // Direct children first, then every deeper level added by
                        // FindTotalChildren, giving the total descendant count.
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            if (item.Decisions.DoWhileLoops.Count > 0)
            {
                foreach (DoWhileLoop i in item.Decisions.DoWhileLoops)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            if (item.Decisions.ForStatements.Count > 0)
            {
                foreach (ForStatement i in item.Decisions.ForStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            if (item.Decisions.WhileLoops.Count > 0)
            {
                foreach (WhileLoop i in item.Decisions.WhileLoops)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            if (item.Decisions.ForEachStatements.Count > 0)
            {
                foreach (ForEachStatement i in item.Decisions.ForEachStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            if (item.Decisions.SwitchStatements.Count > 0)
            {
                foreach (SwitchStatement i in item.Decisions.SwitchStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.totalChildren = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            FindTotalChildren(bd);
                        }
                    }

                    if (tempTotal < GraphView.GraphData.totalChildren)
                    {
                        tempTotal = GraphView.GraphData.totalChildren;
                    }
                }
                if (maxReturn < (tempTotal * GraphView.GraphData.offset))
                {
                    maxReturn = tempTotal * GraphView.GraphData.offset;
                }
                GraphView.GraphData.totalChildren = 0;
            }

            // The result depends only on tempTotal t: (t * t / 2 + t) * offset, which replaces the
            // values stored per family. Example: t = 5 and offset 10 give (12.5 + 5) * 10 = 175;
            // with no nested entries at all it is 0.
            maxReturn = (((tempTotal * (tempTotal / 2)) + tempTotal) * GraphView.GraphData.offset);
            return maxReturn;
        }

        /// <summary>
        /// Adds the number of nodes below bd, across all depths, to the shared totalChildren;
        /// callers seed the counter first.
        /// </summary>
        private void FindTotalChildren(BaseDecisions bd)
        {
            GraphView.GraphData.totalChildren += bd.Nested.Count;
            foreach (BaseDecisions b in bd.Nested)
            {
                FindTotalChildren(b);
            }
        }

        /// <summary>
        /// Estimates the canvas height from nesting depth. tierChildren restarts as [0]; each
        /// top-level statement overwrites slot 0 and merges its deeper levels through
        /// setTierChildren, which only adds slots or raises values. The final Count is therefore
        /// one more than the deepest depth across all statements.
        /// </summary>
        private double setMaxHeight(Method item)
        {
            double maxReturn = 0;
            GraphView.GraphData.tierChildren.Clear();
            GraphView.GraphData.tierChildren.Add(0);
            double totTier = 0;

            if (item.Decisions.IfStatements.Count > 0)
            {
                foreach (IfStatement i in item.Decisions.IfStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            if (item.Decisions.DoWhileLoops.Count > 0)
            {
                foreach (DoWhileLoop i in item.Decisions.DoWhileLoops)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            if (item.Decisions.ForStatements.Count > 0)
            {
                foreach (ForStatement i in item.Decisions.ForStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            if (item.Decisions.WhileLoops.Count > 0)
            {
                foreach (WhileLoop i in item.Decisions.WhileLoops)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            if (item.Decisions.ForEachStatements.Count > 0)
            {
                foreach (ForEachStatement i in item.Decisions.ForEachStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            if (item.Decisions.SwitchStatements.Count > 0)
            {
                foreach (SwitchStatement i in item.Decisions.SwitchStatements)
                {
                    if (i.IsNested is false)
                    {
                        GraphView.GraphData.tierChildren[0] = i.Nested.Count;
                        foreach (BaseDecisions bd in i.Nested)
                        {
                            setTierChildren(bd, 1);
                        }
                    }
                }
            }

            totTier = Convert.ToDouble(GraphView.GraphData.tierChildren.Count);

            if(totTier == 0)
            {
                totTier = 1;
            }

            // Three offsets per tier: a Count of 3 with offset 10 gives 90.
            maxReturn = totTier * GraphView.GraphData.offset * 3;
            // Cleared so the drawMaster methods start from an empty list and rebuild it for each
            // statement.
            GraphView.GraphData.tierChildren.Clear();
            return maxReturn;
        }

        /// <summary>
        /// Layout state shared across all drawing calls. xLoc and yLoc form the drawing cursor, and
        /// offset is the basic grid unit in pixels. locList and nestedLocList are x,y anchor stacks for
        /// switch-case children and other children respectively, and tierChildren holds the widest
        /// node count per depth of the current tree.
        /// </summary>
        public static class GraphData
        {
            /// <summary>
            /// Top-level shapes sit at this point. Each drawMaster method moves yLoc down past its
            /// subtree, while xLoc stays on the centre column chosen by drawNewLine.
            /// </summary>
            public static double xLoc { get; set; }
            public static double yLoc { get; set; }
            /// <summary>
            /// An int, so offset / 2 truncates in the shape calculations.
            /// </summary>
            public static int offset { get; set; }
            /// <summary>
            /// The widest child count in the subtree being laid out, set by findMaxChildren and
            /// zeroed before and after each statement is drawn.
            /// </summary>
            public static int maxChildren { get; set; }
            /// <summary>
            /// Raised by setMaxTierChildren and reset to 0 by the constructor.
            /// </summary>
            public static double maxTierChildren { get; set; }
            /// <summary>
            /// The running descendant count shared by setMaxWidth and FindTotalChildren.
            /// </summary>
            public static int totalChildren { get; set; }
            /// <summary>
            /// The centre column chosen by drawNewLine, which transverseForConditions uses to
            /// decide the horizontal scroll.
            /// </summary>
            public static double scrollOff { get; set; }
            /// <summary>
            /// The canvas size from the first call after layout; both values stay 0 until then.
            /// </summary>
            public static double startX { get; set; }
            public static double startY { get; set; }

            /// <summary>
            /// These lists are static, so every GraphView shares them and they outlive a single
            /// draw; drawNewLine clears only the canvas children, not these lists.
            /// </summary>
            public static List<double> locList = new List<double>();
            public static List<double> nestedLocList = new List<double>();
            ///<summary>
            ///Holds line coordinates of multiple lines, until
            ///the next line
            ///</summary>
            public static List<double> lineLocList = new List<double>();
            public static List<double> tierChildren = new List<double>();
        }
    }
}
