// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
namespace Helpers;

/// <summary>Cancellation hook implemented by the caller of the conversion.</summary>
public interface ICancellationCheck
{
    /// <summary>Throws <see cref="OperationCanceledException"/> when the run has been cancelled.</summary>
    void Check();
}
