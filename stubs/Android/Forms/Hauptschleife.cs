// Stands in for the Android main looper that Xamarin.Forms' Android platform runs on: one thread, a queue of work,
// timers, and a SynchronizationContext so that async continuations come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The main loop: work items run one after another on the thread that called Laufen.</summary>
    public sealed class Hauptschleife
    {
        readonly Queue<Action> _Arbeit = new Queue<Action>();
        readonly AutoResetEvent _Signal = new AutoResetEvent(false);
        readonly Stopwatch _Uhr = Stopwatch.StartNew();
        Thread _Thread;
        volatile bool _Beendet;
        long _LetzteArbeit;

        public Hauptschleife()
        {
            Kontext = new HauptschleifenKontext(this);
        }

        /// <summary>The loop of the process, once one is created.</summary>
        public static Hauptschleife Aktuelle { get; private set; }

        public SynchronizationContext Kontext { get; }

        public bool IstHauptthread => _Thread == null || Thread.CurrentThread == _Thread;

        /// <summary>Milliseconds since the last work item ran.</summary>
        public long RuheSeit => _Uhr.ElapsedMilliseconds - Interlocked.Read(ref _LetzteArbeit);

        /// <summary>Asked when the queue is empty; returns true when it did something (then the loop looks again).</summary>
        public Func<bool> Leerlauf { get; set; }

        /// <summary>Makes this the loop of the current thread (the thread that will call Laufen).</summary>
        public static Hauptschleife Erstellen()
        {
            var schleife = new Hauptschleife { _Thread = Thread.CurrentThread };
            Aktuelle = schleife;
            SynchronizationContext.SetSynchronizationContext(schleife.Kontext);
            return schleife;
        }

        /// <summary>A loop on a thread of its own (Forms.Init without the launcher, e.g. in a test process).</summary>
        public static Hauptschleife ImHintergrund()
        {
            var schleife = new Hauptschleife();
            var t = new Thread(schleife.Laufen) { IsBackground = true, Name = "Hauptthread" };
            schleife._Thread = t;
            Aktuelle = schleife;
            t.Start();
            return schleife;
        }

        public void Posten(Action aktion)
        {
            lock (_Arbeit)
            {
                _Arbeit.Enqueue(aktion);
            }
            _Signal.Set();
        }

        /// <summary>Runs the action on the loop and waits for it.</summary>
        public void Senden(Action aktion)
        {
            if (Thread.CurrentThread == _Thread)
            {
                aktion();
                return;
            }
            Exception fehler = null;
            using var fertig = new ManualResetEventSlim(false);
            Posten(() =>
            {
                try { aktion(); }
                catch (Exception ex) { fehler = ex; }
                finally { fertig.Set(); }
            });
            fertig.Wait();
            if (fehler != null)
                throw new TargetInvocationExceptionOhneStack(fehler);
        }

        /// <summary>Calls the callback on the loop after each interval while it returns true.</summary>
        public void Zeitgeber(TimeSpan intervall, Func<bool> rückruf)
        {
            Timer timer = null;
            timer = new Timer(_ => Posten(() =>
            {
                bool weiter;
                try { weiter = rückruf(); }
                catch
                {
                    timer.Dispose();
                    throw;
                }
                if (weiter && !_Beendet)
                    timer.Change(intervall, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, intervall, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs work until Beenden is called.</summary>
        public void Laufen()
        {
            _Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Kontext);
            while (!_Beendet)
            {
                Action aktion = null;
                lock (_Arbeit)
                {
                    if (_Arbeit.Count > 0)
                        aktion = _Arbeit.Dequeue();
                }
                if (aktion != null)
                {
                    Ausführen(aktion);
                    Interlocked.Exchange(ref _LetzteArbeit, _Uhr.ElapsedMilliseconds);
                    continue;
                }
                bool getan = false;
                try { getan = Leerlauf?.Invoke() ?? false; }
                catch (Exception ex) { Melden(ex); }
                if (!getan)
                    _Signal.WaitOne(20);
            }
        }

        public void Beenden()
        {
            _Beendet = true;
            _Signal.Set();
        }

        static void Ausführen(Action aktion)
        {
            try { aktion(); }
            catch (Exception ex) { Melden(ex); }
        }

        /// <summary>An exception that reached the loop: on a phone the app would close; here it is printed.</summary>
        public static void Melden(Exception ex)
        {
            var innen = ex is TargetInvocationExceptionOhneStack t ? t.InnerException : ex;
            Console.WriteLine($"[Fehler] {innen.GetType().Name}: {innen.Message}");
            Console.Error.WriteLine(innen);
        }

        sealed class HauptschleifenKontext : SynchronizationContext
        {
            readonly Hauptschleife _Schleife;
            public HauptschleifenKontext(Hauptschleife schleife) { _Schleife = schleife; }
            public override void Post(SendOrPostCallback d, object state) => _Schleife.Posten(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _Schleife.Senden(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    sealed class TargetInvocationExceptionOhneStack : Exception
    {
        public TargetInvocationExceptionOhneStack(Exception inner) : base(inner.Message, inner) { }
    }
}
