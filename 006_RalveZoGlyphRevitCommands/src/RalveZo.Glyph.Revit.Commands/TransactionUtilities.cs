using Autodesk.Revit.DB;
using RalveZo.Revit.Handlers;

namespace RalveZo.Glyph.Revit.Commands;

/// <summary>
/// Failure handling for the commands' transactions: warnings are dismissed instead of shown to the user, so a
/// command runs through without warning dialogs; errors are left to Revit.
/// </summary>
public static class TransactionUtilities
{
    /// <summary>
    /// Gives the transaction the commands' failure handling; returns it, so it can be used where it is created.
    /// </summary>
    public static Transaction SetFailureHandling(this Transaction transaction)
    {
        FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
        options.SetFailuresPreprocessor(new WarningErrorHandler());
        options.SetClearAfterRollback(true);
        transaction.SetFailureHandlingOptions(options);
        return transaction;
    }
}
