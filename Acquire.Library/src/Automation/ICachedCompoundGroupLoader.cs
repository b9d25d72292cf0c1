/*
 * Disposable source that loads every cached compound group, or one by id.
 */
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public interface ICachedCompoundGroupLoader : IDisposable
    {
        IEnumerable<ICachedCompoundGroup> Load();
        ICachedCompoundGroup Load(int id);
    }
}
