/*
 * Groups start and end actions for four stages, convert, link, arrange and save, so a caller can
 * report progress for each stage.
 */
using System;

namespace UiPathCnv.Business.Sherpa
{
    public interface IStartEndCallback
    {
        Action Start { get; }
        Action End { get; }
    }

    public interface IProgessCallback
    {
        IStartEndCallback Convert { get; }
        IStartEndCallback Link { get; }
        IStartEndCallback Arrangement { get; }
        IStartEndCallback Save { get; }

    }
}
