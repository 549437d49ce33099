/*
 * Drone upgrade that applies the DAMAGE upgrade type to its targeted weapon.
 */
namespace WeaponUpgrades;
    
public class DroneDamageUpgrade : DroneUpgrade {
    
    protected override UpgradeType GetUpgradeType() => UpgradeType.DAMAGE;
}
