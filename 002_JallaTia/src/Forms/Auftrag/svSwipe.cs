/*
 * Adds left and right swipe recognizers to a given view; each swipe shows one of two shell targets
 * through the app shell's tab display. A null target makes that swipe do nothing.
 */
namespace JallaTia.Forms.Auftrag;

internal class svSwipe {
    Xamarin.Forms.ShellNavigationState LeftTarget;
    Xamarin.Forms.ShellNavigationState RightTarget;
    public svSwipe(Xamarin.Forms.View ParentSwipeArea, Xamarin.Forms.ShellNavigationState LeftTarget, Xamarin.Forms.ShellNavigationState RightTarget) {
        this.LeftTarget = LeftTarget;
        this.RightTarget = RightTarget;
        var LeftRecognizer = new Xamarin.Forms.SwipeGestureRecognizer {
            Direction = Xamarin.Forms.SwipeDirection.Left
        };
        var RightRecognizer = new Xamarin.Forms.SwipeGestureRecognizer {
            Direction = Xamarin.Forms.SwipeDirection.Right
        };
        LeftRecognizer.Swiped += SwipeLeft_Swiped;
        RightRecognizer.Swiped += SwipeRight_Swiped;
        ParentSwipeArea.GestureRecognizers.Add(LeftRecognizer);
        ParentSwipeArea.GestureRecognizers.Add(RightRecognizer);
    }

    /// <summary>
    /// A rightward swipe shows LeftTarget, as if pulling the left neighbour into view.
    /// </summary>
    private void SwipeRight_Swiped(object sender, Xamarin.Forms.SwipedEventArgs e) {
        if (LeftTarget != null) {
            AppShell.Instanz.TabFensterZeigen(LeftTarget);
        }
    }

    private void SwipeLeft_Swiped(object sender, Xamarin.Forms.SwipedEventArgs e) {
        if (RightTarget != null) {
            AppShell.Instanz.TabFensterZeigen(RightTarget);
        }
    }
}
