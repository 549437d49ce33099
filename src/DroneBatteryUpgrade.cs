/*
 * Drone upgrade that applies the BATTERY upgrade type to its targeted weapon.
 */
namespace WeaponUpgrades;
    
public class DroneBatteryUpgrade : DroneUpgrade {
    
    protected override UpgradeType GetUpgradeType() => UpgradeType.BATTERY;
}
