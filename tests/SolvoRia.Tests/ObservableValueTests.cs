/*
 * Checks that an ObservableValue initialised with a computation and a dependency list recomputes
 * when a dependency changes, and doesn't recompute when the dependency is set to the value it
 * already holds.
 */
using Xunit;

public class ObservableValueTests
{
    [Fact]
    public void DependentIsRecomputedOnAChangeAndNotOnAnEqualValue()
    {
        var width = new ObservableValue<int>(200);
        int computed = 0;
        var visible = new ObservableValue<bool>();
        visible.Initialise(() => { computed++; return width.Valeur > 0; }, new BindingList { width });
        Assert.True(visible.Valeur);

        width.Valeur = 0;
        Assert.False(visible.Valeur);
        int count = computed;

        // Setting 0 again leaves the computation count unchanged.
        width.Valeur = 0;
        Assert.Equal(count, computed);
    }
}
