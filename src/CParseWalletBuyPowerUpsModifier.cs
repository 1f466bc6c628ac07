/// <summary>
/// A coin spend on a powerup (the caller adds the powerup once the spend succeeds).
/// </summary>
public class CParseWalletBuyPowerUpsModifier : CParseWalletModifierSpend
{
	private PowerupInventoryEvent.Inventory m_Powerup;

	public CParseWalletBuyPowerUpsModifier(CoinPurchaseProduct oProduct, PowerupInventoryEvent.Inventory oPowerup) : base(oProduct)
	{
		m_Powerup = oPowerup;
	}

	public override string Item
	{
		get { return m_Powerup != null && m_Powerup.getPowerup != null ? m_Powerup.getPowerup.m_DisplayName : base.Item; }
	}
}
