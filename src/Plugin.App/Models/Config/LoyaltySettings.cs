/*
 * Holds three loyalty switches: the feature itself, bonus earning and bonus spending.
 */
namespace Plugin.App.Models.Config;
public class LoyaltySettings
{
    public bool LoyaltyEnabled { get; set; }

    public bool BonusEarnEnabled { get; set; }

    public bool BonusSpendEnabled { get; set; }
}
