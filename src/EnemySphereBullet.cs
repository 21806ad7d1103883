using UnityEngine;
public class WarpTunnelUVOffset :  MonoBehaviour 
{
   private Renderer rend;
   public float SlidingSpeed = 10.0f;
   public float RotatingSpeed = 100.0f;
       
   void Start () 
   {
   rend = GetComponent<Renderer>();  
   }
   
   void Update () 
   { 
      // U grows linearly with time: with RotatingSpeed 100, offset rises by 1.0 per second (one
      // texture repeat), reaching 2.0 at Time.time 2.
      float offset = Time.time * RotatingSpeed *0.01f;
      float offset2 = Time.time * SlidingSpeed * 0.01f;
      // Update relies on rend having been cached in Start.
      rend.material.SetTextureOffset("_MainTex", new Vector2(offset,offset2));	   
   }	
}
public class movetodirection : MonoBehaviour 
{
float speed=1.0f;
    void Awake()
    {
     speed = Random.Range(-2.0f, 2.0f);
    }
    void LateUpdate () 
    {
	  // Moves 2 units per second along local left, scaled by frame time.
	  this.transform.Translate(Vector3.left * 2 * Time.deltaTime);
	} 
}
