/*
 * Replaceable clock that gives local time, UTC time and today's date.
 */
using System;

namespace Acquire.Library.Automation
{
    public interface ITimeProvider
    {
        DateTime Now();

        DateTime UtcNow();

        DateTime Today();
    }
}
