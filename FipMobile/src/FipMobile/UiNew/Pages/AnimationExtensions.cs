/*
 * Fades Xamarin.Forms elements in or out, one animation at a time per element. A show and a hide
 * started close together therefore run in sequence instead of interleaving. Each element gets its
 * own single-slot SemaphoreSlim, created on first use in a static dictionary. SetVisible and
 * SetInvisible take that semaphore before animating and release it afterwards.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FipMobile.UiNew.Pages
{
    static class AnimationExtensions
    {
        private static readonly Dictionary<VisualElement, SemaphoreSlim> _animationSemaphores = new Dictionary<VisualElement, SemaphoreSlim>();

        public static Task ChangeVisibility(this VisualElement element, bool isVisible)
        {
            return isVisible ? element.SetVisible() : element.SetInvisible();
        }

        public static async Task SetVisible(this VisualElement element)
        {
            await Wait(element);

            element.IsVisible = true;

            // The 1 ms drop to zero opacity makes the 250 ms fade always start from transparent,
            // even if the element was left partly faded.
            await element.FadeTo(0, 1);
            await element.FadeTo(1, 250);

            Release(element);
        }

        public static async Task SetInvisible(this VisualElement element)
        {
            await Wait(element);

            await element.FadeTo(0, 400);

            element.IsVisible = false;

            Release(element);
        }

        private static async Task Wait(VisualElement element)
        {
            if (!_animationSemaphores.TryGetValue(element, out var semaphoreSlim))
            {
                semaphoreSlim = new SemaphoreSlim(1, 1);
                _animationSemaphores[element] = semaphoreSlim;
            }

            await semaphoreSlim.WaitAsync();
        }

        private static void Release(VisualElement element)
        {
            _animationSemaphores[element].Release();
        }
    }
}
