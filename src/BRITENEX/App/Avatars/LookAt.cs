/*
 * Builds a playable graph at Start that runs a LookAtJob on the Animator. The job is bound to the
 * head, the body, and a target object placed one unit ahead of the head along this object's
 * forward. The Animator's clip starts at a random point, and OnDisable destroys both the graph and
 * the target.
 */
using UnityEngine;

using UnityEngine.Experimental.Animations;
using UnityEngine.Playables;
using UnityEngine.Animations;

namespace BRITENEX.App.Avatars
{
public class LookAt : MonoBehaviour
{
    [SerializeField] public Transform _head;
    [SerializeField] public Transform _body;
    [SerializeField] private GameObject _target;
    [SerializeField] public float _minAngle = -60f;
    [SerializeField] public float _maxAngle = 60f;

    private PlayableGraph _graph;
    private AnimationScriptPlayable _lookAtPlayable;
    
    void Start() //Animation Jobs 
    {
        Vector3 lookAtPosition = _head.position + gameObject.transform.rotation * Vector3.forward;
        _target.transform.position = lookAtPosition;
        _graph = PlayableGraph.Create("LookAt");
        _graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        var output = AnimationPlayableOutput.Create(_graph, "ouput", GetComponent<Animator>());

        Animator animator = GetComponent<Animator>();
        animator.fireEvents = false;
        // Starting "Take 001" at a random normalized time between 5 and 10 puts each instance at a
        // different point of the clip.
        animator.Play("Take 001", -1, UnityEngine.Random.Range(5f, 10f));

        // Min and max are sorted, so angles entered in swapped order in the inspector still give
        // MinAngle ≤ MaxAngle. The target is bound as a scene transform, while the head and body
        // are stream transforms.
        var lookAtJob = new LookAtJob
        {
            Head = animator.BindStreamTransform(_head),
            Body = animator.BindStreamTransform(_body),
            MinAngle = Mathf.Min(_minAngle, _maxAngle),
            MaxAngle = Mathf.Max(_minAngle, _maxAngle),
            Target = animator.BindSceneTransform(_target.transform),
            Axis = Vector3.forward
        };

        _lookAtPlayable = AnimationScriptPlayable.Create(_graph, lookAtJob);
        output.SetSourcePlayable(_lookAtPlayable);
        _graph.Play();
    }

    /// <summary>
    /// The graph and the target GameObject are destroyed together.
    /// </summary>
    void OnDisable() 
    {
        _graph.Destroy();
        Destroy(_target);
    }
}
}
