/*
 * Turns browser events from ChromiumEventCatcher into recorder actions on one shared stream.
 * Catchers for Chrome, Edge and Electron start when the first subscriber arrives and stop when the
 * shared subscription is torn down. Clicks become click actions and key-ups become type-into
 * actions, with the element XPath parsed into settings. Other event types are dropped. The
 * Internet Explorer source never emits, and Dispose ends the stream through a replayed signal.
 */
using BR.Recorder;

using OneOf;
using OneOf.Types;

using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

using Web.Core;
using Web.Core.Browsers.Chromium;

namespace EVVIVIO.Recorder.Actions.Listeners
{
    public sealed class WebActionListener : IActionListener, IDisposable
    {
        /// <summary>
        /// Replays its one value, so a subscription made after Dispose still sees the signal and
        /// TakeUntil completes it at once.
        /// </summary>
        private readonly ReplaySubject<Unit> _disposalSubject;
        private bool _disposed;

        public WebActionListener()
        {
            _disposalSubject = new ReplaySubject<Unit>(1);
            // Publish with RefCount shares one underlying subscription among all subscribers. The
            // catchers start on the first subscription and stop when the last one leaves.
            Actions = Observable.Merge(
                    GetChromiumActionsObservable(),
                    GetInternetExplorerActionsObservable())
                .TakeUntil(_disposalSubject)
                .Publish()
                .RefCount();
        }

        public IObservable<OneOf<RecorderAction, Exception>> Actions { get; }

        public void Dispose()
        {
            // Repeated calls do nothing, so the disposal signal is sent only once.
            if (_disposed)
            {
                return;
            }

            // TakeUntil reacts to this value and completes Actions for current subscribers.
            _disposalSubject.OnNext(Unit.Default);
            _disposalSubject.OnCompleted();

            _disposed = true;
        }

        private IObservable<OneOf<RecorderAction, Exception>> GetChromiumActionsObservable()
        {
            return Observable.Create<EventPattern<CatchEventArgs>>(observer =>
                {
                    // One token is shared by all three catcher starts and is cancelled once in
                    // teardown.
                    var cts = new CancellationTokenSource();
                    ChromiumEventCatcher.Start(true, BrowserType.Chrome, cts.Token);
                    ChromiumEventCatcher.Start(true, BrowserType.Edge, cts.Token);
                    ChromiumEventCatcher.Start(true, BrowserType.Electron, cts.Token);

                    var observable = Observable.FromEventPattern<CatchEventArgs>(
                        handler => ChromiumEventCatcher.OnEventCatch += handler,
                        handler => ChromiumEventCatcher.OnEventCatch -= handler);

                    // Disposal runs in add order: the event handler is detached first, then the
                    // token is cancelled, then each browser's catcher is stopped.
                    var disposables = new System.Reactive.Disposables.CompositeDisposable();
                    disposables.Add(observable.Subscribe(observer));
                    disposables.Add(System.Reactive.Disposables.Disposable.Create(cts, cts =>
                    {
                        cts.Cancel();
                        cts.Dispose();
                    }));

                    disposables.Add(System.Reactive.Disposables.Disposable.Create(() => ChromiumEventCatcher.Stop(BrowserType.Chrome)));
                    disposables.Add(System.Reactive.Disposables.Disposable.Create(() => ChromiumEventCatcher.Stop(BrowserType.Edge)));
                    disposables.Add(System.Reactive.Disposables.Disposable.Create(() => ChromiumEventCatcher.Stop(BrowserType.Electron)));

                    return disposables;
                })
                .Select(pattern => ConvertCatchEventToAction(pattern.EventArgs))
                .Where(actionOrNone => actionOrNone.IsT0)
                .Select(actionOrNone => (OneOf<RecorderAction, Exception>)actionOrNone.AsT0);
        }

        private IObservable<OneOf<RecorderAction, Exception>> GetInternetExplorerActionsObservable()
        {
            return Observable.Never<OneOf<RecorderAction, Exception>>();
        }

        private static OneOf<RecorderAction, None> ConvertCatchEventToAction(CatchEventArgs args)
        {
            return args.EventType switch
            {
                EventType.Click => new ClickElementRecorderAction
                {
                    RecorderMode = RecorderOrPickerMode.Web,
                    ClickType = Activities.Desktop.Core.MouseClickType.Click,
                    XPathSettings = BR.XPath.XPathParser.ParseXpathToSettings(args.XPathToElement)
                },
                EventType.Keyup => new TypeIntoElementRecorderAction
                {
                    RecorderMode = RecorderOrPickerMode.Web,
                    Text = args.Keys,
                    XPathSettings = BR.XPath.XPathParser.ParseXpathToSettings(args.XPathToElement)
                },
                EventType.None => new None(),
                _ => new None()
            };
        }
    }
}
