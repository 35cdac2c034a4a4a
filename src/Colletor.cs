/*
 * Recycles scenery as it leaves this trigger during play: trees jump 120 units ahead, a ground
 * part moves forward past the other ground parts, and a block is reported to Spawner by its
 * grandparent's name.
 */
using UnityEngine;

public class Colletor : MonoBehaviour
{
	void Start ()
    {
	
	}
	
	void OnTriggerExit(Collider col)
    {
        if(GameController.controller.game == GameStatus.LIVE)
        {
            if (col.CompareTag("Tree"))
            {
                col.gameObject.transform.position += Vector3.forward * 120;
            }
            else if(col.CompareTag("Ground"))
            {
                col.transform.localPosition = Util.SetPositionZ(col.transform.localPosition,  Spawner.groundPathLength*(Spawner.s.groundParts.Count - 1) + col.transform.localPosition.z);
            }
            else if(col.CompareTag("Block"))
            {
                Spawner.s.HitByColector(col.transform.parent.parent.gameObject.name);
            }
        }
    }
}
