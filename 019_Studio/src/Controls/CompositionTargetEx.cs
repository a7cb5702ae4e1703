/*
 * Raises a per-frame Rendering event driven by the main window's RequestAnimationFrame. The first
 * subscriber starts a self-renewing loop in which each callback requests the next frame. When the
 * last handler is removed, _hasSubscribers turns false and the next callback returns without
 * requesting again, which ends the loop. Without a desktop main window no frames are requested.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace Studio.Controls
{
    internal sealed class CompositionTargetEx
    {
        private readonly TopLevel _mainWindow;

        private TimeSpan _lastRendering;
        private bool _hasSubscribers;
        
        private event EventHandler<TimeSpan> _rendering;
        
        internal CompositionTargetEx()
        {
            // This is null outside a classic desktop lifetime, and every frame request is then
            // skipped.
            _mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        }
        
        public event EventHandler<TimeSpan> Rendering
        {
            add
            {
                _hasSubscribers = true;

                if (_rendering is null)
                {
                    // start my own rendering loop
                    _mainWindow?.RequestAnimationFrame(HandleCompositionTargetRendering);
                }
                
                // make sure it's subscribed only once
                _rendering -= value;
                _rendering += value;
            }
            remove
            {
                _rendering -= value;

                if (_rendering is null)
                {
                    _hasSubscribers = false;
                }
            }
        }

        private void HandleCompositionTargetRendering(TimeSpan renderingTime)
        {
            if (!_hasSubscribers)
            {
                // stop my own rendering loop
                return;
            }
            
            if (renderingTime == _lastRendering)
            {
                // invalid event call - actually nothing scheduled for rendering
                _mainWindow?.RequestAnimationFrame(HandleCompositionTargetRendering);
                
                return;
            }
            
            // Storing the timestamp lets the next callback recognise a repeated frame time.
            _lastRendering = renderingTime;
            _rendering?.Invoke(this, renderingTime);
            
            _mainWindow?.RequestAnimationFrame(HandleCompositionTargetRendering);
        }
    }
}
