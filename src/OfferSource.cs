/// <summary>
/// What makes an offer bundle active. A Catalogue bundle is active by itself (inside its start and
/// end times when the catalogue gives them); the others only once that source has activated them,
/// for the bundle's durationHours or the end the source gives.
/// </summary>
public enum OfferSource
{
    Catalogue,
    NotEnoughQuanta,
    AppboyCampaign,
    AppboyNewsfeed,
}
