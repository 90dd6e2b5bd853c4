// Stands in for the engine: an Animator that keeps what is played and set on it and answers from
// that; it runs no clips.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<AvatarIKGoal, (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight)> m_IK =
            new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name) => Shader.PropertyToID(name);

        /// <summary>Without a time, a state already playing keeps its time and a new one starts at 0.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // Here Play changes the state at once, and any negative layer means layer 0. Unity
            // applies Play at the next animator update, and with -1 it uses the first layer that
            // holds the state.
            layer = layer < 0 ? 0 : layer;
            var current = GetCurrentAnimatorStateInfo(layer);
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = current.shortNameHash == stateNameHash ? current.normalizedTime : 0f;
            m_States[layer] = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = normalizedTime };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_States.TryGetValue(layerIndex, out var state) ? state : default;
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => m_LayerWeights.TryGetValue(layerIndex, out var weight) ? weight : layerIndex == 0 ? 1f : 0f;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var value) ? value : 0f;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => m_IK[goal] = GetIK(goal) with { positionWeight = value };
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => m_IK[goal] = GetIK(goal) with { rotationWeight = value };
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => m_IK[goal] = GetIK(goal) with { position = goalPosition };
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => m_IK[goal] = GetIK(goal) with { rotation = goalRotation };
        public Vector3 GetIKPosition(AvatarIKGoal goal) => GetIK(goal).position;
        public float GetIKPositionWeight(AvatarIKGoal goal) => GetIK(goal).positionWeight;

        private (Vector3 position, Quaternion rotation, float positionWeight, float rotationWeight) GetIK(AvatarIKGoal goal) =>
            m_IK.TryGetValue(goal, out var ik) ? ik : (Vector3.zero, Quaternion.identity, 0f, 0f);
    }
}
