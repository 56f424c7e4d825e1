/*
 * Configures Revit transactions so failures are handled in code instead of through modal prompts.
 * SetErrorHandling attaches an ErrorHandler as the failures preprocessor and returns the same
 * transaction for chaining. While failures are processed, Revit passes them to PreprocessFailures,
 * which deletes warnings and tries to resolve errors, recording the description and severity of
 * the last failure it reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace RalveZo.Revit.Extensions {
    public static class TransactionUtilities {
        /// <summary>
        /// Besides the preprocessor, failure state is cleared after a rollback, modal handling is
        /// not forced, and mini warnings are delayed.
        /// </summary>
        public static Transaction SetErrorHandling(this Transaction transaction) {
            FailureHandlingOptions failOpt = transaction.GetFailureHandlingOptions();
            var failHandler = new ErrorHandler();
            failOpt.SetFailuresPreprocessor(failHandler);
            failOpt.SetClearAfterRollback(true);
            failOpt.SetForcedModalHandling(false);
            failOpt.SetDelayedMiniWarnings(true);
            transaction.SetFailureHandlingOptions(failOpt);
            return transaction;
        }
    }

    public class ErrorHandler : IFailuresPreprocessor {
        public ErrorHandler() {
            ErrorMessage = "";
            ErrorSeverity = "";
        }

        public string ErrorMessage { get; set; }
        public string ErrorSeverity { get; set; }

        /// <summary>
        /// Warnings are deleted and the loop continues. The first non-warning failure that gets
        /// through its branch without an exception returns ProceedWithCommit, so later failures in
        /// the list are not visited. If only warnings were seen, or every error attempt threw,
        /// Continue is returned.
        /// </summary>
        public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
            IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
            foreach (FailureMessageAccessor failureMessageAccessor in failures) {
                FailureDefinitionId eId = failureMessageAccessor.GetFailureDefinitionId();
                try {
                    // Message and severity are overwritten for each failure, so afterwards they
                    // describe the last one reached. A description that cannot be read becomes
                    // empty.
                    ErrorMessage = failureMessageAccessor.GetDescriptionText();
                } catch {
                    ErrorMessage = "";
                }

                try {
                    FailureSeverity fseverity = failureMessageAccessor.GetSeverity();
                    ErrorSeverity = fseverity.ToString();
                    if (fseverity == FailureSeverity.Warning) {
                        failuresAccessor.DeleteWarning(failureMessageAccessor);
                    } else {
                        // When DetachElements is permitted, the failure is resolved with its
                        // current resolution type. Otherwise each other resolution type, except
                        // Invalid and the count entry, is tried in enum order until one resolves
                        // without throwing.
                        if (failureMessageAccessor.HasResolutions()) {
                            if (failuresAccessor.IsFailureResolutionPermitted(failureMessageAccessor,
                                FailureResolutionType.DetachElements)) {
                                failuresAccessor.ResolveFailure(failureMessageAccessor);
                            } else {
                                IEnumerable<FailureResolutionType> resolutionTypes =
                                    Enum.GetValues(typeof(FailureResolutionType)).Cast<FailureResolutionType>()
                                        .Where(f => f != failureMessageAccessor.GetCurrentResolutionType() &&
                                                    f != FailureResolutionType.DetachElements &&
                                                    f != FailureResolutionType.Invalid &&
                                                    f != FailureResolutionType.FailureResolutionTypeCount);

                                bool success = false;
                                foreach (FailureResolutionType failResolution in resolutionTypes) {
                                    try {
                                        failureMessageAccessor.SetCurrentResolutionType(failResolution);
                                        failuresAccessor.ResolveFailure(failureMessageAccessor);
                                        success = true;
                                    } catch {
                                    }

                                    if (success) {
                                        break;
                                    }
                                }
                            }
                        }

                        return FailureProcessingResult.ProceedWithCommit;
                    }
                } catch {
                }
            }

            return FailureProcessingResult.Continue;
        }
    }
}
