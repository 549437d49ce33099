/*
 * Drone upgrade that applies the LIFESTEAL upgrade type to its targeted weapon.
 */
namespace WeaponUpgrades;

public class DroneLifestealUpgrade : DroneUpgrade {
    
    protected override UpgradeType GetUpgradeType() => UpgradeType.LIFESTEAL;
}
