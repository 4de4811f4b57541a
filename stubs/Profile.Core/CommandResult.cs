// Replacement for the maker's core library, which can't be had: what every write returns.
namespace Profile.Core.Domain.Commands;

public interface ICommandResult
{
    bool Success { get; }
    string? Message { get; }
}

public record CommandResult(bool Success, string? Message) : ICommandResult;
