// Stand-in for the part of Xamarin.Forms.Platform.Android's renderers that carries effects: PlatformEffect, and the
// native container view an element gets when it is first drawn, to which the element's platform effects attach
// (an effect that listens for clicks on it is then what a touch on the element reaches). An element whose type (or
// base type) has a renderer exported with [assembly: ExportRenderer] gets that renderer as its container.
using System;
using System.Runtime.CompilerServices;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class NativeViews
    {
        static readonly ConditionalWeakTable<Element, AViewGroup> containers = new ConditionalWeakTable<Element, AViewGroup>();

        /// <summary>The element's native container, made (and the element's effects attached to it) on the first call.</summary>
        public static AViewGroup For(Element element)
        {
            if (containers.TryGetValue(element, out var container))
                return container;
            container = Renderer(element) ?? new FrameLayout(Forms.Context);
            containers.Add(element, container);
            element.EffectControlProvider = new EffectControlProvider(container);
            return container;
        }

        /// <summary>The exported renderer of the element's type, made with the activity and given the element.</summary>
        static AViewGroup Renderer(Element element)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            if (!(element is VisualElement visual) || type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
            renderer.SetElement(visual);
            return (AViewGroup)renderer;
        }

        sealed class EffectControlProvider : IEffectControlProvider
        {
            readonly AViewGroup container;

            public EffectControlProvider(AViewGroup container)
            {
                this.container = container;
            }

            public void RegisterEffect(Effect effect)
            {
                // The platform sets it as the real renderers do (its setter is internal to Xamarin.Forms).
                if (effect is PlatformEffect platformEffect)
                    typeof(PlatformEffect<AViewGroup, AView>).GetProperty(nameof(platformEffect.Container)).SetValue(platformEffect, container);
            }
        }
    }
}
