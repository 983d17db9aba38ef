/// <summary>
/// Caches the plating station in Init, then reports whether its meal has a presentation plate and
/// returns that meal; both calls need Init first.
/// </summary>
public class ServingTool : Tool 
{
    PlatingStation _platingStation;
    StationManager _stationManager;

    public override void Init()
    {
        base.Init();

        _stationManager = RootBehaviour<Game>.Instance.stationManager;
        _platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;
    }

    public bool HaveMeal()
    {
        return _platingStation.meal.ServingHasPresentationPlate();
    }

    public Meal GetMeal()
    {
        return _platingStation.meal;
    }
}
