/*
 * On Awake, gets a StrobesController, rebuilds its materials and animation texture, then gives the
 * Beacons group the shared beacons texture from StrobesAnimationData.
 */
using UnityEngine;
using System.Linq;

public class StrobeBeacon : MonoBehaviour {
    StrobesController strobes;
    private void Awake() {
        strobes = StrobesController.SetupController(this);
        if(strobes) {
            strobes.RebuildMaterials();
            strobes.RebuildAnimationTexture();
            StrobeSystem.Group grp = strobes.strobeSystem.groups.FirstOrDefault(g => g.id == StrobeSystem.GroupId.Beacons);
            grp.animation = StrobesAnimationData.I.beaconsAnimationTexture;
        }
    }
}
