/// <summary>
/// Eight research categories, numbered 0 to 7, with CALM_RIDE at zero.
/// </summary>
public enum ResearchCategoryType
{
  CALM_RIDE,
  THRILL_RIDE,
  COASTER,
  TRANSPORT_RIDE,
  WATER_RIDE,
  DECO,
  SHOPS,
  STATISTICS,
}
