// Stands for MAUI's platform handlers: each window, page and view gets a handler with no native
// view behind it, so navigation completes, focus moves and alerts reach the phone's user.
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace PhoneHost;

/// <summary>
/// Every window type gets a WindowHandler and every other element a ViewHandler, each backed by a
/// bare object; a navigation request is finished at once and its stack is passed to the navigated
/// callback.
/// </summary>
class HeadlessContext(IServiceProvider services, Action<IReadOnlyList<IView>> navigated) : IMauiContext, IMauiHandlersFactory
{
    public IServiceProvider Services => services;

    public IMauiHandlersFactory Handlers => this;

    public IElementHandler GetHandler(Type type) => typeof(IWindow).IsAssignableFrom(type) ? new WindowHandler() : new ViewHandler(navigated);

    public IElementHandler GetHandler<T>() where T : IElement => GetHandler(typeof(T));

    public Type GetHandlerType(Type iview) => GetHandler(iview).GetType();

    public IMauiHandlersCollection GetCollection() => throw new NotSupportedException();

    public object GetService(Type serviceType) => null;

    class WindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowHandler>())
    {
        protected override object CreatePlatformElement() => new object();
    }

    class ViewHandler(Action<IReadOnlyList<IView>> navigated) : ViewHandler<IView, object>(Mapper, Commands)
    {
        // As on a phone, a view that is disabled loses its focus.
        static readonly PropertyMapper<IView, ViewHandler> Mapper = new()
        {
            [nameof(IView.IsEnabled)] = (handler, view) => { if (!view.IsEnabled) view.IsFocused = false; },
        };

        static readonly CommandMapper<IView, ViewHandler> Commands = new()
        {
            [nameof(IView.Focus)] = (handler, view, request) =>
            {
                view.IsFocused = true;
                ((FocusRequest)request).TrySetResult(true);
            },
            [nameof(IView.Unfocus)] = (handler, view, request) => view.IsFocused = false,
            [nameof(IStackNavigation.RequestNavigation)] = (handler, view, request) =>
            {
                var stack = ((NavigationRequest)request).NavigationStack;
                ((IStackNavigation)view).NavigationFinished(stack);
                handler.navigated(stack);
            },
        };

        readonly Action<IReadOnlyList<IView>> navigated = navigated;

        protected override object CreatePlatformView() => new object();
    }
}
