namespace Game.Board
{
    /// <summary>
    /// How a board object is drawn; Normal is every object's starting state.
    /// </summary>
    public enum VisualState
    {
        Normal,
        Selected,
        PossibleRouteDestination,
        HighlightedForRouteDestination,
        PossibleToBuy,
        HighlightedForBuy
    }
}
