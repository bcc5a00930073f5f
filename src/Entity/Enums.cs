/*
 * Defines the receipt document kinds and the failure causes a MidedexResponse can report.
 */
using System.Diagnostics.CodeAnalysis;

namespace RenvaNex.Entity;

public enum DocumentTypes
{
    Scontrino = 0,
    AnnulloRt = 1,
    ResoRt = 2,
    Altro = 3
}

public enum FailureReasons
{
    PaperEnd = 0, RtDocumentNotFound = 2, Disconnection = 1, GenericError = 3
}
