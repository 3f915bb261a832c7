/*
 * Drives a hair collider body with Unity physics joints and feeds the simulated motion back into
 * an animated node. Awake records the pose of the matching animated node and this object's
 * transform relative to it. Start finds the "_PhysicsRoot" and "_PhysicsOut" objects under
 * "c_head", attaches a spring-limited HingeJoint and a FixedJoint there, places this rigidbody at
 * the recorded offset and connects both joints to it. FixedUpdate snaps the body back when it
 * drifts too far, Update and OnEnable repeat the placement after a rescale or re-enable, and
 * LateUpdate copies the "_PhysicsOut" rotation onto the animated node.
 */
using UnityEngine;

public class HairColJoin : MonoBehaviour
{
    /// <summary>
    /// Hinge on the "_PhysicsRoot" object; Start adds one when none is assigned, and its object's
    /// position is the anchor FixedUpdate measures drift against.
    /// </summary>
    public HingeJoint HairJoint = null;	// 髪物理Joint
    /// <summary>
    /// Fixed joint on the "_PhysicsOut" object, also added by Start when unset; its object's local
    /// rotation is what LateUpdate copies onto AnimNull.
    /// </summary>
    public FixedJoint HairJoint2 = null;
    /// <summary>
    /// This object's world transform expressed in the animated node's space, captured in Awake; its
    /// translation column gives the rest offset from the joint object.
    /// </summary>
    public Matrix4x4 offset_m;
    /// <summary>
    /// Local pose of the animated node at Awake; each placement resets both physics objects to this
    /// pose before computing where this body goes.
    /// </summary>
    public Vector3 init_pos;
    public Quaternion init_rot;
    public Vector3 init_scl;

    /// <summary>
    /// Animated node that LateUpdate turns toward the simulated rotation; found in Start under the
    /// grandparent.
    /// </summary>
    private GameObject AnimNull = null;
    /// <summary>
    /// Set true at the end of Start; being public it is serialized, so a copy made from an
    /// initialized instance skips Awake's capture and keeps the copied pose and offset.
    /// </summary>
    public bool init_flg = false;
    /// <summary>
    /// Running sum of stretch beyond the rest offset, decayed each physics step and reset on a snap
    /// or in OnEnable.
    /// </summary>
    public float err_power = 0.0f;
    /// <summary>
    /// World scale seen last frame; Update compares against it to detect a rescale.
    /// </summary>
    public Vector3 prev_scl = new Vector3(1.0f,1.0f,1.0f);
        
    void Awake ()
    {
        if(init_flg){
            return;
        }
        // The animated counterpart is searched under the parent by this object's name with "_col"
        // removed, e.g. "hair01_col" looks for "hair01"; if nothing is found the fields keep their
        // defaults.
        GameObject getTarget = Common.Utility.FindChildren(
            gameObject.name.Replace("_col",string.Empty),
            gameObject.transform.parent.gameObject,
            false);
        
        if(getTarget){
            init_pos = getTarget.transform.localPosition;
            init_rot = getTarget.transform.localRotation;
            init_scl = getTarget.transform.localScale;
            
            // Multiplying the node's later world matrix by this recovers where this object should
            // sit relative to wherever the node ends up.
            offset_m = Matrix4x4.Inverse(getTarget.transform.localToWorldMatrix)
                * gameObject.transform.localToWorldMatrix;
        }
    }

	// Use this for initialization
	void Start ()
    {
        // Seeds the scale tracker so Update does not treat the first frame as a rescale.
        prev_scl = gameObject.transform.lossyScale;

        GameObject getRoot = null;
        GameObject getOut = null;

        GameObject getHead = Common.Utility.FindChildren(
            "c_head",
            gameObject.transform.parent.parent.gameObject,
            false);
		// The physics objects are children of "c_head" named after this object, e.g.
		// "hair01_col_PhysicsRoot"; the out object is looked up only when the root exists.
		var phRootTransform = getHead.transform.FindChild(gameObject.name+"_PhysicsRoot");
        if(phRootTransform){
            getRoot = phRootTransform.gameObject;
        }
        
        if(getRoot){
        	var phOutTransform = getHead.transform.FindChild(gameObject.name+"_PhysicsOut");
            if(phOutTransform){
            	getOut = phOutTransform.gameObject;
            }
        }
        
        // Same name as in Awake but searched under the grandparent; LateUpdate does nothing while
        // this is null.
        AnimNull = Common.Utility.FindChildren(
            gameObject.name.Replace("_col",string.Empty),
            gameObject.transform.parent.parent.gameObject,
            false);


        if(!HairJoint){
            HairJoint = getRoot.AddComponent(typeof(HingeJoint)) as HingeJoint;
        }

        if(!HairJoint2){
            HairJoint2 = getOut.AddComponent(typeof(FixedJoint)) as FixedJoint;
        }

        HairJoint.gameObject.SetActive(true);
        HairJoint2.gameObject.SetActive(true);
        
        // Joints are disconnected before the pose reset so moving the physics objects does not
        // drag this body through the joints.
        HairJoint.connectedBody = null;
        HairJoint2.connectedBody = null;

        getRoot.transform.localPosition = init_pos;
        getRoot.transform.localRotation = init_rot;
        getRoot.transform.localScale = init_scl;

        getOut.transform.localPosition = init_pos;
        getOut.transform.localRotation = init_rot;
        getOut.transform.localScale = init_scl;
        
        // The root's world matrix times the captured offset gives this body's target placement:
        // position from the translation column, rotation from the forward (column 2) and up
        // (column 1) axes.
        Matrix4x4 matrix = getRoot.transform.localToWorldMatrix * offset_m;
        Vector4 column = matrix.GetColumn(3);// 移動成分のみ使う

        
        gameObject.rigidbody.isKinematic = false;
        gameObject.transform.position = new Vector3(column.x, column.y, column.z);
        gameObject.transform.rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
        gameObject.rigidbody.velocity = Vector3.zero;
        gameObject.rigidbody.angularVelocity = Vector3.zero;
        
	    // Each inertia component is raised to at least 0.005, e.g. (0.001, 0.02, 0.003) becomes
	    // (0.005, 0.02, 0.005).
	    Vector3 inertia = gameObject.rigidbody.inertiaTensor;
	    if(inertia.x < 0.005f) inertia.x = 0.005f;
	    if(inertia.y < 0.005f) inertia.y = 0.005f;
	    if(inertia.z < 0.005f) inertia.z = 0.005f;

		gameObject.rigidbody.inertiaTensor = inertia;
		


        
        // Hinge swing is limited to -30..30 degrees with a spring of strength 10; the fixed joint
        // gets no settings.
        HairJoint.useLimits = true;
        JointLimits limits  = new JointLimits();
        limits.min = -30.0f;
        limits.max = 30.0f;
        HairJoint.limits = limits;

        HairJoint.useSpring = true;
        JointSpring spring  = new JointSpring();
        spring.spring       = 10f;
        HairJoint.spring    = spring;
        // Both joints are connected only after the body has been placed and its velocities zeroed,
        // so the link starts from the placed pose.
        HairJoint.connectedBody = gameObject.rigidbody;
        HairJoint2.connectedBody = gameObject.rigidbody;


        getOut.rigidbody.isKinematic = false;

        init_flg = true;
	}
	
    void FixedUpdate ()
    {
        if(HairJoint && HairJoint2){
            // Stretch is the distance from the hinge object to this body minus the length of the
            // rest offset; positive when pulled apart, negative when closer.
            Vector3 v = HairJoint.gameObject.transform.position - gameObject.transform.position;
            Vector4 c = offset_m.GetColumn(3);
            Vector3 joint_power = new Vector3(c.x, c.y, c.z);
            
            float err = v.magnitude - joint_power.magnitude;
            err_power += err;

            // The threshold scales with world size: at scale (1,1,1) it is 0.1·√3 ≈ 0.173. A
            // steady stretch of 0.02 per step, decayed by 0.99, passes it on about the tenth step,
            // and the body is then snapped onto the hinge object's pose with velocities cleared.
            if(err_power > 0.1f*gameObject.transform.lossyScale.magnitude){
                gameObject.rigidbody.isKinematic = false;
                gameObject.transform.position = HairJoint.gameObject.transform.position;
                gameObject.transform.rotation = HairJoint.gameObject.transform.rotation;
                gameObject.rigidbody.velocity = Vector3.zero;
                gameObject.rigidbody.angularVelocity = Vector3.zero;
                err_power = 0.0f;
            }else{
                // Decay keeps brief or alternating errors from adding up to a snap.
                err_power *= 0.99f;
            }
        }

	}


	void Update(){
		// When world scale has moved more than 0.001 since last frame, the same disconnect, reset
		// and re-place sequence as Start runs again.
		if(UnityEngine.Vector3.Distance(gameObject.transform.lossyScale,prev_scl) > 0.001f){
			if(HairJoint && HairJoint2){
			    GameObject root = HairJoint.gameObject;
                GameObject luteGetOut = HairJoint2.gameObject;
                
                
			
			    if(root && luteGetOut){
	                HairJoint.connectedBody = null;
                    HairJoint2.connectedBody = null;
                    root.transform.localPosition = init_pos;
                    root.transform.localRotation = init_rot;
                    root.transform.localScale = init_scl;


			        luteGetOut.transform.localPosition = init_pos;
			        luteGetOut.transform.localRotation = init_rot;
			        luteGetOut.transform.localScale = init_scl;
                
			        Matrix4x4 matrix = root.transform.localToWorldMatrix * offset_m;
			        Vector4 column = matrix.GetColumn(3);// 移動成分のみ使う
				        
				        
			        gameObject.rigidbody.isKinematic = false;
			        gameObject.transform.position = new Vector3(column.x, column.y, column.z);
			        gameObject.transform.rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
			        gameObject.rigidbody.velocity = Vector3.zero;
			        gameObject.rigidbody.angularVelocity = Vector3.zero;
				        
		        Vector3 inertia = gameObject.rigidbody.inertiaTensor;
			    if(inertia.x < 0.005f) inertia.x = 0.005f;
				 if(inertia.y < 0.005f) inertia.y = 0.005f;
			    if(inertia.z < 0.005f) inertia.z = 0.005f;
		
				gameObject.rigidbody.inertiaTensor = inertia;
	                
				        // Only the spring is reapplied here; the limits set in Start are left as
				        // they are.
				        JointSpring spring  = new JointSpring();
				        spring.spring       = 10f;
				        HairJoint.spring    = spring;
				        HairJoint.connectedBody = gameObject.rigidbody;
				        HairJoint2.connectedBody = gameObject.rigidbody;
				        
				    }
	            }
	        }
		
		// Updated every frame, so the check always compares against the immediately previous
		// scale.
		prev_scl = gameObject.transform.lossyScale;
	}
	
	
	
	void LateUpdate(){
		if(HairJoint && HairJoint2 && AnimNull){
	        
	        // Blends 95% of the way toward the physics object's local rotation each frame, e.g.
	        // with 10° between them the node is left 0.5° short.
	        AnimNull.transform.localRotation = Quaternion.Slerp(AnimNull.transform.localRotation, HairJoint2.gameObject.transform.localRotation,0.95f);
		}

	}
	
	
	
    void OnDisable () {
        if(HairJoint && HairJoint2){
            // Velocities are cleared and the joint objects deactivated so simulation stops while
            // this component is off; OnEnable reverses this.
            gameObject.rigidbody.velocity = Vector3.zero;
            gameObject.rigidbody.angularVelocity = Vector3.zero;
            
            HairJoint.gameObject.SetActive(false);
            HairJoint2.gameObject.SetActive(false);
        }
    }
    
    void OnEnable () {
        // OnEnable runs before Start, so on the first enable the joints are normally unset and
        // only err_power is reset; Start does the initial placement.
        err_power = 0.0f;
        if(HairJoint && HairJoint2){
            HairJoint.gameObject.SetActive(true);
            HairJoint2.gameObject.SetActive(true);
            GameObject root = null;
            GameObject luteGetOut = null;
            
            GameObject getHead = Common.Utility.FindChildren(
                "c_head",
                gameObject.transform.parent.parent.gameObject,
                false);
			// Root and out objects are re-found and activated, then the placement from Start is
			// repeated without reapplying spring or limits.
			var phRootTransform = getHead.transform.FindChild(gameObject.name+"_PhysicsRoot");
            if(phRootTransform){
                root = phRootTransform.gameObject;
                root.SetActive(true);
            }
            
            if(root){
            	var phOutTransform = getHead.transform.FindChild(gameObject.name+"_PhysicsOut");
                if(phOutTransform){
                	luteGetOut = phOutTransform.gameObject;
                	luteGetOut.SetActive(true);
                }
            }
            
			if(root && luteGetOut){
		        HairJoint.connectedBody = null;
		        HairJoint2.connectedBody = null;
		        root.transform.localPosition = init_pos;
		        root.transform.localRotation = init_rot;
		        root.transform.localScale = init_scl;


		        luteGetOut.transform.localPosition = init_pos;
		        luteGetOut.transform.localRotation = init_rot;
		        luteGetOut.transform.localScale = init_scl;
		        
		        Matrix4x4 matrix = root.transform.localToWorldMatrix * offset_m;
		        Vector4 column = matrix.GetColumn(3);// 移動成分のみ使う
		        
		        
		        gameObject.rigidbody.isKinematic = false;
		        gameObject.transform.position = new Vector3(column.x, column.y, column.z);
		        gameObject.transform.rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
		        gameObject.rigidbody.velocity = Vector3.zero;
		        gameObject.rigidbody.angularVelocity = Vector3.zero;
		        
		       Vector3 inertia = gameObject.rigidbody.inertiaTensor;
		    if(inertia.x < 0.005f) inertia.x = 0.005f;

		    if(inertia.y < 0.005f) inertia.y = 0.005f;

			if(inertia.z < 0.005f) inertia.z = 0.005f;

			gameObject.rigidbody.inertiaTensor = inertia;


		        HairJoint.connectedBody = gameObject.rigidbody;
		        HairJoint2.connectedBody = gameObject.rigidbody;
		        
		    }
        }
    }


	void OnDestroy(){
        if(HairJoint)
        {
            // Only the joint components are destroyed; the "_PhysicsRoot" and "_PhysicsOut"
            // objects remain.
            DestroyObject(HairJoint);
            HairJoint = null;
        }

        if(HairJoint2)
        {
            DestroyObject(HairJoint2);
            HairJoint2 = null;
        }
	}
}
