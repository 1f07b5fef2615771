/*
 * A test window that passes text from its input boxes to the IBOFertiService and writes the
 * outcome into the one result box, xTextBlockResult. Each of the five buttons wired in the
 * constructor resets that box, makes one service call and appends localized headings and items
 * below it. The colour shows the outcome: red for errors or missing input, green for a valid
 * formula, and dark blue or black for reports. The handlers share only the controls and keep no
 * state between clicks, so they can run in any order. Formula checks read xInputFormula, and the
 * method-based checks read xMethodCode.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using System.Windows;
using System.Globalization;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Engine.Contracts;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Fenetre permettant de tester le fonctionnement du Parser
    /// </summary>
    public partial class FertiParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FertiParser"/> class.
        /// </summary>
        public FertiParser()
        {
            // InitializeComponent creates the x-named controls, so it must run before the handlers
            // are attached below; otherwise those fields would still be null.
            InitializeComponent();
            // Each handler is attached once per window instance, so each click runs its handler
            // once.
            xCompilButton.Click += XCompilButton_Click;
            xCheckFertiButton.Click += XCheckFertiButton_Click;
            xGetFertiDataButton.Click += XGetFertiDataButton_Click;
            xCheckMethod.Click += XCheckMethod_Click;
            xCompileFormula.Click += XCompileFormula_Click;
        }

        /// <summary>
        /// Handles the Click event of the XCompileFormula control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void XCompileFormula_Click(object sender, RoutedEventArgs e)
        {
            // The box is cleared and set to red first, so an error or missing-input message shows
            // in red; only the success branch switches to green.
            xTextBlockResult.Clear();
            xTextBlockResult.Foreground = Brushes.Red;

            string inputText = xInputFormula.Text;
            // Empty or whitespace-only input skips the service call and shows the NoFormula text
            // instead.
            if (!string.IsNullOrWhiteSpace(inputText))
            {
                // The compile outcome is judged from AllErrors() alone; IsSuccess is not consulted
                // here.
                BusinessResult result = ServiceProviderHelper<IBOFertiService>.Instance.CompileFormulaText(inputText);

                // AllErrors() is null-checked before Any() is called on it. When at least one
                // error exists, every message in Violations is listed, each one after a blank
                // line.
                if (result.AllErrors() != null && result.AllErrors().Any())
                {
                    foreach (BusinessViolation businessViolation in result.Violations)
                    {
                        xTextBlockResult.AppendText("\n\n");
                        xTextBlockResult.AppendText(businessViolation.Message);
                    }
                }
                else
                {
                    xTextBlockResult.Foreground = Brushes.Green;
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.CorrectInputFormula"));
                }
            }
            else
            {
                // Assigning Text replaces the whole content, and the red set above still applies.
                xTextBlockResult.Text = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.NoFormula");
            }
        }

        private void XCheckMethod_Click(object sender, RoutedEventArgs e)
        {
            // The colour is chosen later in each branch, after the result of the check is known.
            xTextBlockResult.Clear();

            string methodCode = xMethodCode.Text;
            // A blank method code skips the service call and shows the mandatory-code message in
            // red.
            if (!string.IsNullOrWhiteSpace(methodCode))
            {
                int numberCompiledFormulas;
                int numberFormulas;
                List<string> methodList;
                List<string> postList;
                // CheckCompile fills four out values for the given method code: the total formula
                // count, the compiled count, the method names and the post names.
                ServiceProviderHelper<IBOFertiService>.Instance.CheckCompile(methodCode, out numberFormulas, out numberCompiledFormulas, out methodList, out postList);

                xTextBlockResult.Foreground = Brushes.DarkBlue;
                // The resource format receives the compiled count as {0} and the total as {1}. For
                // example, 3 of 5 formulas compiled passes 3 and then 5.
                xTextBlockResult.Text = string.Format(CultureInfo.InvariantCulture,
                    ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.CompiledFormulaCount"),
                    numberCompiledFormulas,
                    numberFormulas);
                xTextBlockResult.AppendText("\n\n");
                xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.MethodList"));
                xTextBlockResult.AppendText("\r\n");
                // A null method list leaves the MethodList heading with nothing under it, and the
                // post section still follows.
                if (methodList != null)
                {
                    foreach (string methodName in methodList)
                    {
                        xTextBlockResult.AppendText(methodName);
                        xTextBlockResult.AppendText("\n");
                    }
                }

                xTextBlockResult.AppendText("\n\n");
                xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.PostList"));
                xTextBlockResult.AppendText("\r\n");
                foreach (string postName in postList)
                {
                    xTextBlockResult.AppendText(postName);
                    xTextBlockResult.AppendText("\n");
                }
            }
            else
            {
                xTextBlockResult.Foreground = Brushes.Red;
                xTextBlockResult.Text = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.MandotoryCodeMethod");
            }
        }

        /// <summary>
        /// Handles the Click event of the XGetFertiDataButton control.
        /// Affiche les codes injectés dans le parser en utilisant le code spécifique passé en paramètre.
        /// Le code spécifique est testé par compilation et en cas d'erreur de compilation, un message correspondant à la compilation est affiché.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void XGetFertiDataButton_Click(object sender, RoutedEventArgs e)
        {
            // The box is reset to black and emptied before the input check, so a blank method code
            // leaves an empty box.
            xTextBlockResult.Foreground = Brushes.Black;
            xTextBlockResult.Text = string.Empty;          

            // Nothing is shown for a blank code, not even a message.
            if (string.IsNullOrWhiteSpace(xMethodCode.Text))
            {
                return;
            }

            // The value is an array of lists. This handler reads index 0 as posts, index 1 as
            // tables and index 2 as formulas, matching the heading keys used for each.
            BusinessResult<List<string>[]> injectedData = ServiceProviderHelper<IBOFertiService>.Instance.GetInjectedData(xMethodCode.Text);
            // On failure or a null value, nothing is written and the box stays empty; no violation
            // text is shown.
            if (injectedData.IsSuccess
                && injectedData.Value != null)
            {
                xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.DataRecovery"));
                xTextBlockResult.AppendText("\n\n");
                // A section's heading and items appear only when its list is non-null and
                // non-empty. The blank-line separators between sections are appended either way.
                if (injectedData.Value[0] != null
                    && injectedData.Value[0].Any())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedPost"));
                    foreach (string textInjectedPost in injectedData.Value[0])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        // Each item goes on its own line with a dash prefix; for example, an entry
                        // "Abc" becomes "- Abc".
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0}", textInjectedPost));
                    }
                }
                xTextBlockResult.AppendText("\n\n");
                if (injectedData.Value[1] != null
                    && injectedData.Value[1].Any())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedTable"));
                    foreach (string textInjectedTable in injectedData.Value[1])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0}", textInjectedTable));
                    }
                }
                xTextBlockResult.AppendText("\n\n");
                if (injectedData.Value[2] != null
                    && injectedData.Value[2].Any())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedFormula"));
                    foreach (string textInjectedFormula in injectedData.Value[2])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0}", textInjectedFormula));
                    }
                }
            }
        }

        /// <summary>
        /// Affiche les codes fertilisation non associés et le nombre de code injectés dans le Parser par méthodes du paramètre GUI
        /// </summary>
        private void XCheckFertiButton_Click(object sender, RoutedEventArgs e)
        {
            xTextBlockResult.Foreground = Brushes.Black;
            xTextBlockResult.Clear();

            // This returns the crop names that the service reports as lacking a method; the count
            // and the list follow.
            BusinessResult<List<string>> businessResultCrop = ServiceProviderHelper<IBOFertiService>.Instance.GetFertiCropWithoutMethod();
            if (businessResultCrop.IsSuccess
                && businessResultCrop.Value != null)
            {
                xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.FertiCropNameRecovery"));
                xTextBlockResult.AppendText("\n\n");
                // A non-empty list prints a count header followed by one line per name; for
                // example, 4 names give the count 4 and then four lines. An empty list prints the
                // AllFertiCropAssociated text instead. This part formats with CurrentCulture,
                // while the other sections use InvariantCulture.
                if (businessResultCrop.Value.Any())
                {
                    xTextBlockResult.AppendText(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.UnassociatedFertiCrop"), businessResultCrop.Value.Count));
                    foreach (string textFertiCrop in businessResultCrop.Value)
                    {
                        xTextBlockResult.AppendText("\r\n");
                        xTextBlockResult.AppendText(string.Format(CultureInfo.CurrentCulture, "- {0}", textFertiCrop));
                    }
                }
                else
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.AllFertiCropAssociated"));
                }
            }

            // This second call runs whatever the first call returned, so the counts can still
            // appear after a failed crop lookup.
            BusinessResult<List<KeyValuePair<string, int>>[]> businessResultInjectedData = ServiceProviderHelper<IBOFertiService>.Instance.GetInjectedDataNumber();

            if (businessResultInjectedData.IsSuccess
                && businessResultInjectedData.Value != null)
            {
                xTextBlockResult.AppendText("\n\n");
                xTextBlockResult.AppendText("\n\n");
                xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.DataRecoveryCountByMethod"));
                xTextBlockResult.AppendText("\n\n");
                // The IsNullOrEmpty extension covers both a null list and an empty one, so a
                // section is skipped in either case.
                if (!businessResultInjectedData.Value[0].IsNullOrEmpty())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedPostForMethodCode"));
                    foreach (KeyValuePair<string, int> textInjectedPost in businessResultInjectedData.Value[0])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        // Each pair prints as key then count; for example, key "M1" with value 12
                        // gives "- M1 : 12".
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0} : {1}", textInjectedPost.Key, textInjectedPost.Value));
                    }
                }
                xTextBlockResult.AppendText("\n\n");
                if (!businessResultInjectedData.Value[1].IsNullOrEmpty())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedTableForMethodCode"));
                    foreach (KeyValuePair<string, int> textInjectedTable in businessResultInjectedData.Value[1])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0} : {1}", textInjectedTable.Key, textInjectedTable.Value));
                    }
                }
                xTextBlockResult.AppendText("\n\n");
                if (!businessResultInjectedData.Value[2].IsNullOrEmpty())
                {
                    xTextBlockResult.AppendText(ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.InjectedFormulaForMethodCode"));
                    foreach (KeyValuePair<string, int> textInjectedFormula in businessResultInjectedData.Value[2])
                    {
                        xTextBlockResult.AppendText("\r\n");
                        xTextBlockResult.AppendText(string.Format(CultureInfo.InvariantCulture, "- {0} : {1}", textInjectedFormula.Key, textInjectedFormula.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the XCompilButton control.
        /// Compile les codes au niveau du module Fertiplot et affiche les statistiques de compilation.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void XCompilButton_Click(object sender, RoutedEventArgs e)
        {
            xTextBlockResult.Clear();
            BusinessResult businessResult;
            int nbFormulaCompiled, nbInjectedFormula;
            // CompileFormulas returns the business result and two counts through out parameters.
            ServiceProviderHelper<IBOFertiService>.Instance.CompileFormulas(out businessResult, out nbFormulaCompiled, out nbInjectedFormula); 
            xTextBlockResult.Foreground = Brushes.Black;
            // Here {0} receives the injected formula count and {1} the compiled count. For
            // example, 5 injected and 3 compiled pass 5 and then 3.
            xTextBlockResult.Text = string.Format(CultureInfo.InvariantCulture, ApplicationResources.Instance.GetString("Core.Fertilizing.FertiParser.CompiledFormulaCount"), nbInjectedFormula, nbFormulaCompiled);

            // The count line is always shown in black. Violations are added, and the box turns
            // red, only when the result failed and at least one error exists.
            if (!businessResult.IsSuccess
                && businessResult.AllErrors() != null  && businessResult.AllErrors().Any())
            {
                xTextBlockResult.Foreground = Brushes.Red;
                foreach (BusinessViolation violation in businessResult.Violations)
                {
                    xTextBlockResult.AppendText("\n\n");
                    xTextBlockResult.AppendText(violation.Message);
                }
            }
        }
    }
}
