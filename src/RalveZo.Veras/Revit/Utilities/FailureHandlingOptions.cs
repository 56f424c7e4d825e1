/*
 * Makes a Revit transaction deal with its own failures instead of showing them to the user in
 * dialogs. The extension methods attach a failures preprocessor to the transaction and return the
 * same transaction, so they can be chained. FailureHandler deletes warnings. On the first error it
 * tries a resolution and then asks for rollback. It records the description and severity of the
 * last message it handled.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Veras.Revit.Utilities
{
    public static class FailureHandlingOptions
    {
        public static Transaction SetFailureHandlingToHideUserDialogs(this Transaction tx)
        {
            return SetFailureHandling(tx, new FailureHandler());
        }

        /// <summary>
        /// Changes the transaction's options and writes them back, so it must run before the
        /// transaction commits for the handler to see its failures.
        /// </summary>
        public static Transaction SetFailureHandling(this Transaction tx, IFailuresPreprocessor failuresPreprocessor)
        {
            Autodesk.Revit.DB.FailureHandlingOptions failureHandlingOptions = tx.GetFailureHandlingOptions();
            // Clears the failures once the transaction rolls back.
            failureHandlingOptions.SetClearAfterRollback(true);
            failureHandlingOptions.SetFailuresPreprocessor(failuresPreprocessor);
            tx.SetFailureHandlingOptions(failureHandlingOptions);

            return tx;
        }


        public class FailureHandler : IFailuresPreprocessor
        {
            /// <summary>
            /// Overwritten for each message, so it holds the last message handled, or empty text
            /// when reading the description threw.
            /// </summary>
            public string ErrorMessage { get; set; }
            public string ErrorSeverity { get; set; }

            public FailureHandler()
            {
                this.ErrorMessage = "";
                this.ErrorSeverity = "";

            }

            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                foreach (FailureMessageAccessor fma in failuresAccessor.GetFailureMessages())
                {
                    try
                    {
                        this.ErrorMessage = fma.GetDescriptionText();
                    }
                    catch
                    {
                        this.ErrorMessage = "";
                    }

                    try
                    {
                        FailureSeverity fs = fma.GetSeverity();
                        this.ErrorSeverity = fs.ToString();
                        // Deleting warnings keeps them from being shown and from blocking the
                        // commit.
                        if (fs == FailureSeverity.Warning) failuresAccessor.DeleteWarning(fma);
                        else
                        {
                            if (fma.HasResolutions())
                            {
                                if (failuresAccessor.IsFailureResolutionPermitted(fma, FailureResolutionType.DetachElements))
                                    failuresAccessor.ResolveFailure(fma);
                                else
                                {
                                    // Tries every other resolution type except the ones excluded
                                    // here, in enum order.
                                    var frts = Enum.GetValues(typeof(FailureResolutionType)).Cast<FailureResolutionType>()
                                        .Where(f => f != fma.GetCurrentResolutionType() && f != FailureResolutionType.DetachElements && f != FailureResolutionType.Default && (int)f != 100000);
                                    var isSet = false;
                                    foreach (FailureResolutionType frt in frts)
                                    {
                                        try
                                        {
                                            fma.SetCurrentResolutionType(frt);
                                            failuresAccessor.ResolveFailure(fma);
                                            isSet = true;
                                        }
                                        catch { }

                                        // The search stops at the first type that resolves without
                                        // throwing, and the types that fail are skipped quietly.
                                        if (isSet) break;
                                    }
                                }
                            }
                            // Stops at the first error and leaves later messages unhandled, and
                            // rolls back whether or not a resolution worked.
                            return FailureProcessingResult.ProceedWithRollBack;
                        }
                    }
                    catch { }
                    
                }

                // Reached when every message was a warning or threw before the return.
                return FailureProcessingResult.Continue;
            }
        }
    }




}
