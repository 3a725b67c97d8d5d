using UnityEngine;
using System.Collections;

public class ReflectionProbeUpdate : MonoBehaviour
{
	//This script will update the renderer with a probe during runtime. Used to reflect skybox changes onto the probe.
	public MeshRenderer skyMesh;
	[Header ("In seconds")]
	public float interval = 5;
	Material sourceMaterial;

	IEnumerator Start ()
	{
		sourceMaterial = skyMesh.sharedMaterial;
		// The copy keeps SetFloat from changing the shared material asset; OnDestroy destroys it
		// and restores the original.
		skyMesh.sharedMaterial = new Material (skyMesh.sharedMaterial);
		ReflectionProbe probe = GetComponent<ReflectionProbe> ();
		// Starting at -1 makes the first pass render the probe.
		float ReflBlend = -1;
		float ReflBlend2 = -1;
		if (probe) {
			while (true) {
				//Only update the probe if blend is different
				Material skybox = RenderSettings.skybox;
				float Blend = skybox.GetFloat ("_Blend");
				float Blend2 = skybox.GetFloat ("_Blend2");

				// After a render it waits interval seconds; with no change it polls every second.
				if (Blend != ReflBlend || Blend2 != ReflBlend2) {
					ReflBlend = Blend;
					ReflBlend2 = Blend2;
					skyMesh.sharedMaterial.SetFloat ("_Blend", ReflBlend);
					skyMesh.sharedMaterial.SetFloat ("_Blend2", ReflBlend2);
					probe.RenderProbe ();
					yield return new WaitForSeconds (interval);
				} else
					yield return new WaitForSeconds (1);
			}
		}
	}

	void OnDestroy ()
	{
		if (Application.isPlaying && skyMesh && skyMesh.sharedMaterial && skyMesh.sharedMaterial != sourceMaterial) {
			Destroy (skyMesh.sharedMaterial);
			skyMesh.sharedMaterial = sourceMaterial;
		}

	}
}
