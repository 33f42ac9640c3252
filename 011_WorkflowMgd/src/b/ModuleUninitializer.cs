/*
 * Collects cleanup callbacks in one shared stack and runs them when the application domain unloads
 * or the process exits. AddHandler pushes each handler under the shared lock, and
 * SingletonDomainUnload calls them newest first.
 */
using System;
using System.Security;
using System.Collections;
using System.Runtime.ConstrainedExecution;

namespace b
{
  internal class ModuleUninitializer : Stack
  {
    [SecuritySafeCritical]
    internal void AddHandler(System.EventHandler handler)
    {
      lock (@lock)
      {
        // Prepares the handler for a constrained execution region so it is ready to run during
        // shutdown.
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
        this.Push(handler);
      }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
      @lock = new Object();
      _ModuleUninitializer = new ModuleUninitializer();
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
      // One delegate serves both events, so the same stack is walked on domain unload and on
      // process exit.
      System.EventHandler value = new System.EventHandler(this.SingletonDomainUnload);
      AppDomain.CurrentDomain.DomainUnload += value;
      AppDomain.CurrentDomain.ProcessExit += value;
    }

    [SecurityCritical, PrePrepareMethod]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
      lock (@lock)
      {
        IEnumerator enumerator = this.GetEnumerator();

        try
        {
          while (enumerator.MoveNext())
            ((System.EventHandler)enumerator.Current)(source, arguments);
        }
        finally
        {
          IDisposable disposable = enumerator as IDisposable;
          if (disposable != null)
            disposable.Dispose();
        }
      }
    }

    internal static ModuleUninitializer _ModuleUninitializer;
    private static object @lock;
  }
}
