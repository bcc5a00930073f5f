/*
 * Holds the result of one converted command: its outcome, a message, the original and converted
 * command texts and an optional failure cause, which GetDefaultMessage turns into fixed text.
 */
using System.Diagnostics.CodeAnalysis;

namespace RenvaNex.Entity;

public class MidedexResponse
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public string OriginalCommand { get; set; }
    public string ConvertedCommand { get; set; }
    public FailureReasons? FailureReason { get; set; }

    public string GetDefaultMessage()
    {
        // A null reason gives "No Message"; an int cast to the enum that matches no member, such
        // as 7, falls to default and gives an empty string.
        switch (FailureReason)
        {
            case null:
                return "No Message";
            case FailureReasons.PaperEnd:
                return "Paper has terminated";
            case FailureReasons.RtDocumentNotFound:
                return "RT couldn't find any document";
            case FailureReasons.Disconnection:
                return "RT has disconnect";
            case FailureReasons.GenericError:
                return "Generic error";
            default:
                return string.Empty;
        }
    }
} 
