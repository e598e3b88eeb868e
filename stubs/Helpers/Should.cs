// Stand-in for the designer's helper library (namespace Helpers), written from this project's callers.
using System.Linq.Expressions;

namespace Helpers;

/// <summary>Thrown by <see cref="Should"/> when an assertion fails and no other exception is given.</summary>
public class AssertionException : Exception
{
    public AssertionException(string message) : base(message) { }
}

/// <summary>Assertions: each call does nothing when the condition holds and throws otherwise.</summary>
public static class Should
{
    public static void True(in bool condition)
    {
        if (!condition) throw new AssertionException("Assertion failed.");
    }

    /// <summary>Throws <paramref name="exception"/> when <paramref name="condition"/> is false.</summary>
    public static void True(in bool condition, in Exception exception)
    {
        if (!condition) throw exception;
    }

    /// <summary>Evaluates the expression; when false, throws with the expression text in the message.</summary>
    public static void True(in Expression<Func<bool>> expression)
    {
        if (!expression.Compile()()) throw new AssertionException($"Assertion failed: {expression.Body}");
    }

    /// <summary>Like <see cref="True(in Expression{Func{bool}})"/>, but throws a <typeparamref name="TException"/>.</summary>
    public static void True<TException>(in Expression<Func<bool>> expression) where TException : Exception
    {
        if (!expression.Compile()())
            throw (TException)Activator.CreateInstance(typeof(TException), $"Assertion failed: {expression.Body}");
    }

    public static void False(in bool condition)
    {
        if (condition) throw new AssertionException("Assertion failed: the condition is true.");
    }

    /// <summary>Throws <paramref name="exception"/> when <paramref name="condition"/> is true.</summary>
    public static void False(in bool condition, in Exception exception)
    {
        if (condition) throw exception;
    }

    /// <summary>Throws an <see cref="AssertionException"/> with <paramref name="message"/> when <paramref name="condition"/> is true.</summary>
    public static void False(in bool condition, in string message)
    {
        if (condition) throw new AssertionException(message);
    }

    /// <summary>Evaluates the expression; when true, throws with the expression text in the message.</summary>
    public static void False(in Expression<Func<bool>> expression)
    {
        if (expression.Compile()()) throw new AssertionException($"Assertion failed, expected false: {expression.Body}");
    }
}
