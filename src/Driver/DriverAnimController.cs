using UnityEngine;

namespace Driver
{
    [AddComponentMenu("Scripts/Car/DriverAnimController")]
    public class DriverAnimController : MonoBehaviour
    {
        private static int LeftHandLayerIndex = 1;
        private static int RightHandLayerIndex = 2;

        private static readonly int m_leftHandGear  = Animator.StringToHash("LeftHandGear");
        private static readonly int m_rightHandGear = Animator.StringToHash("RightHandGear");

        private static readonly int m_animHeadRotation       = Animator.StringToHash("HeadRotation");
        private static readonly int m_animWheelRotation      = Animator.StringToHash("WheelRotation");
        private static readonly int m_animStateGearSwitch    = Animator.StringToHash("GearSwitch");
        private static readonly int m_animStateHandIdle      = Animator.StringToHash("HandIdle");
        private static readonly int m_animStateHandbrakeIn   = Animator.StringToHash("HandbrakeIn");
        private static readonly int m_animStateHandbrakeOut  = Animator.StringToHash("HandbrakeOut");
        private static readonly int m_animStateWheelRotationAdditive  = Animator.StringToHash("WheelRotationAdditive");

        [SerializeField] private Vector3 m_handTargetOffset;
        [SerializeField] private Vector3 m_rootPositionOffset;
        [SerializeField] private Vector3 m_rootRotationOffset;
        [SerializeField] private Animator m_steeringWheelAnimatorReference;
        [SerializeField] private float m_steeringWheelReferenceRadius;
        [SerializeField] private float m_steeringWheelOffsetAngle;
        [SerializeField] private Vector3 m_steeringWheelOffsetAxis;
        [SerializeField] private float m_shiftDuration = 0.25f;
        [SerializeField] private float m_maxHeadRotation = 30.0f;
        [SerializeField] private float m_smoothTime = 0.3f;

        private Transform m_rootTransform;

        private Transform m_driverTransform;

        private bool m_steeringWheelExists;
        private bool m_handbrakeExists;
        private bool m_shifterExists;

        private Animator m_driverAnimator;
        private Animator m_steeringWheelAnimator;

        private DriverLeverAnimator m_shifterAnimator;
        private DriverLeverAnimator m_handbrakeAnimator;

        private Transform m_steeringWheelTransform;
        private Transform m_steeringWheelAnimatorTransform;

        private Transform m_shifterTarget;
        private Transform m_handbrakeTarget;

        private Transform m_steeringWheelTargetL;
        private Transform m_steeringWheelTargetR;

        private Quaternion m_shifterRotationOffset;
        private Quaternion m_handbrakeRotationOffset;

        private float m_carSteer;
        private float m_carHandbrake;
        private int m_carGear;

        private int m_gearPrev;

        private bool m_isLeftHandAnimations;

        private float m_rightGearWeight;
        private float m_leftGearWeight;

        private float m_headRotationSpeed;
        private float m_headRotationValue = DEFAULT_HEAD_ROTATION;
        private const float DEFAULT_HEAD_ROTATION = 0.5f;

        private bool m_gearAnimationStarted;
        private bool m_outAnimStarted;

        private DriverAnimState m_currentState = DriverAnimState.None;

        private float m_prevRightGearWeight;
        private float m_prevLeftGearWeight;

        private bool m_handbrakeReached;

        private int m_currentHandLayer;
        private int m_currentMaxSteeringAngle;

        void Awake()
        {
            m_driverTransform = transform;
            m_driverAnimator = GetComponent<Animator>();

            m_steeringWheelAnimator = Instantiate(m_steeringWheelAnimatorReference, transform);
            m_steeringWheelAnimatorTransform = m_steeringWheelAnimator.transform;
            foreach (var ikTarget in m_steeringWheelAnimatorTransform.GetComponentsInChildren<DriverIKTarget>(true))
            {
                if (ikTarget.type == DriverTargetType.SteeringWheel)
                {
                    Quaternion rotationOffset = Quaternion.identity;
                    AssignTarget(m_steeringWheelAnimatorTransform, ikTarget, ref m_steeringWheelTargetL, ref m_steeringWheelTargetR, ref rotationOffset);
                }
            }
        }

        private void OnEnable()
        {
            SetHeadRotation(0);
        }

        public void InitIKTargets(
            DriverSteeringWheel steeringWheel,
            DriverLeverAnimator shifterAnimator, Transform shifterTargetL, Transform shifterTargetR, Quaternion shifterRotationOffset,
            DriverLeverAnimator handbrakeAnimator, Transform handbrakeTargetL, Transform handbrakeTargetR, Quaternion handbrakeRotationOffset)
        {
            m_steeringWheelExists = false;
            m_shifterExists = false;
            m_handbrakeExists = false;

            if (steeringWheel != null)
            {
                m_steeringWheelTransform = steeringWheel.transform;

                {
                    m_steeringWheelAnimatorTransform.position = m_steeringWheelTransform.position + m_steeringWheelTransform.up * steeringWheel.offset;
                    m_steeringWheelAnimatorTransform.rotation = m_steeringWheelTransform.rotation;
                    var scale = steeringWheel.radius / m_steeringWheelReferenceRadius;
                    m_steeringWheelAnimatorTransform.localScale = new Vector3(scale, scale, scale);
                }

                m_steeringWheelExists = true;
            }

            if (shifterAnimator != null)
            {
                m_shifterAnimator = shifterAnimator;
                m_shifterRotationOffset = shifterRotationOffset;

                m_isLeftHandAnimations = shifterTargetL != null;

                if (m_isLeftHandAnimations)
                {
                    m_shifterTarget = shifterTargetL;
                    m_currentHandLayer = LeftHandLayerIndex;
                    m_driverAnimator.SetLayerWeight(LeftHandLayerIndex, 1);
                    m_driverAnimator.SetLayerWeight(RightHandLayerIndex, 0);
                }
                else if (shifterTargetR != null)
                {
                    m_shifterTarget      = shifterTargetR;
                    m_currentHandLayer   = RightHandLayerIndex;
                    m_driverAnimator.SetLayerWeight(RightHandLayerIndex, 1);
                    m_driverAnimator.SetLayerWeight(LeftHandLayerIndex, 0);
                }
                m_shifterExists = true;
            }

            if (handbrakeAnimator != null)
            {
                m_handbrakeAnimator = handbrakeAnimator;
                m_handbrakeRotationOffset = handbrakeRotationOffset;

                m_handbrakeTarget = (handbrakeTargetL ?? handbrakeTargetR);
                m_handbrakeExists = true;

                if (m_shifterExists == false)
                {
                    m_isLeftHandAnimations = handbrakeTargetL != null;

                    if (m_isLeftHandAnimations)
                    {
                        m_currentHandLayer = LeftHandLayerIndex;

                        m_driverAnimator.SetLayerWeight(LeftHandLayerIndex, 1);
                        m_driverAnimator.SetLayerWeight(RightHandLayerIndex, 0);
                    }
                    else
                    {
                        m_currentHandLayer = RightHandLayerIndex;

                        m_driverAnimator.SetLayerWeight(RightHandLayerIndex, 1);
                        m_driverAnimator.SetLayerWeight(LeftHandLayerIndex, 0);
                    }
                }
            }

            m_gearPrev = m_carGear;
        }

        #region Setters

        public void SetupSteer (float steer)
        {
            m_carSteer = steer;
        }

        public void SetupHandbrake (float handbrake)
        {
            m_carHandbrake = handbrake;
        }

        public void SetupGear (int gear)
        {
            m_carGear = gear;
        }

        public bool TrySetupSteeringAngle(int steeringAngle, RuntimeAnimatorController driverAnimatorController, RuntimeAnimatorController steeringWheelAnimatorController)
        {
            if (m_currentMaxSteeringAngle == steeringAngle)
            {
                return true;
            }

            if (driverAnimatorController != null && steeringWheelAnimatorController != null)
            { 
                m_driverAnimator.runtimeAnimatorController = driverAnimatorController;
                m_steeringWheelAnimator.runtimeAnimatorController = steeringWheelAnimatorController;
                m_currentMaxSteeringAngle = steeringAngle;
                m_currentState = DriverAnimState.None;

                Update();

                return true;
            }

            return false;
        }

        public void SetupSteeringAngle(int steeringAngle, RuntimeAnimatorController driverAnimatorController, RuntimeAnimatorController steeringWheelAnimatorController)
        {
            if (m_currentMaxSteeringAngle == steeringAngle)
            {
                return;
            }
            m_currentMaxSteeringAngle = steeringAngle;

#if UNITY_EDITOR
            if (driverAnimatorController != null && steeringWheelAnimatorController != null)
#endif
            {
                m_driverAnimator.runtimeAnimatorController = driverAnimatorController;
                m_steeringWheelAnimator.runtimeAnimatorController = steeringWheelAnimatorController;
            }
        }
        #endregion

        #region Method

        private void Update()
        {
            if (m_steeringWheelExists)
            {
                float wheelNormalized = m_carSteer * -0.5f + 0.5f;
                float headNormalized = m_carSteer * -0.1f + 0.1f;
                float velocity = m_carSteer * 30.0f;

                m_driverAnimator.Play(m_animWheelRotation, 0, headNormalized);

                m_steeringWheelAnimator.Play(m_animWheelRotation, 0, wheelNormalized);
                m_steeringWheelTransform.rotation = m_steeringWheelAnimatorTransform.GetChild(0).rotation * Quaternion.AngleAxis(m_steeringWheelOffsetAngle, m_steeringWheelOffsetAxis);

                SetHeadRotation(velocity);
            }

            if (m_shifterExists)
            {
                var currentState = m_driverAnimator.GetCurrentAnimatorStateInfo(m_currentHandLayer);

                if (IsGearState() && m_outAnimStarted == false)
                {
                    if ((m_rightGearWeight >= 0.95f || m_rightGearWeight < m_prevRightGearWeight) && m_isLeftHandAnimations == false ||
                        (m_leftGearWeight >= 0.95f || m_leftGearWeight < m_prevLeftGearWeight) && m_isLeftHandAnimations ||
                        currentState.shortNameHash == m_animStateHandIdle)
                    {
                        m_shifterAnimator.ShiftTo(m_carGear, m_shiftDuration);
 
                        m_outAnimStarted = true;
                    }
                }
            }

            if (m_handbrakeExists && m_currentState == DriverAnimState.HandbrakeIn)
            {
                if (m_rightGearWeight > 0.99f && m_isLeftHandAnimations == false || m_leftGearWeight > 0.95f && m_isLeftHandAnimations)
                {
                    if (m_handbrakeReached == false)
                    { 
                        m_handbrakeAnimator.ShiftTo(1, m_shiftDuration);
                        m_handbrakeReached = true;
                    }

                    if (m_carHandbrake < 0.01f && m_handbrakeAnimator.InTransition() == false && m_outAnimStarted == false)
                    {
                        m_handbrakeAnimator.ShiftTo(0, m_shiftDuration);
                        m_driverAnimator.Play(m_animStateHandbrakeOut, m_currentHandLayer);
                        m_currentState = DriverAnimState.HandbrakeOut;

                        m_outAnimStarted = true;
                    }
                }
                else
                if (m_handbrakeReached == false && m_carHandbrake == 1)
                {
                    HandbrakeIn();
                }
            }

            if (m_gearPrev < m_carGear && m_currentState == DriverAnimState.None)
            {
                GearUp();
            }
            else if (m_gearPrev > m_carGear && m_currentState == DriverAnimState.None)
            {
                GearDown();
            }

            m_gearPrev = m_carGear;

            if (m_carHandbrake > 0 && m_currentState == DriverAnimState.None)
            {
                HandbrakeIn();
            }
        }


        public void SetHeadRotation(float angle)
        {
            float targetValue = 0f;
            float deltaAngle = Mathf.Abs(angle - m_lastAngle);
            if (deltaAngle > MAX_HEAD_ANGLE_TO_RESET)
            {
                m_headRotationValue = DEFAULT_HEAD_ROTATION;
            }
            else
            {
                targetValue = Mathf.Clamp(angle > 180f ? angle - 360f : angle, -m_maxHeadRotation, m_maxHeadRotation);
            }

            m_headRotationValue = Mathf.SmoothDampAngle(m_headRotationValue, (targetValue + m_maxHeadRotation) / (2 * m_maxHeadRotation), ref m_headRotationSpeed, m_smoothTime);
            if (float.IsNaN(m_headRotationValue))
            {
                m_headRotationValue = DEFAULT_HEAD_ROTATION;
            }

            m_driverAnimator.Play(m_animHeadRotation, 3,m_headRotationValue);

            m_lastAngle = angle;
        }

        private const float MAX_HEAD_ANGLE_TO_RESET = 20f;
        private float m_lastAngle = 0f;

        private void HandbrakeIn()
        {
            if (m_handbrakeExists)
            {
                m_driverAnimator.Play(m_animStateHandbrakeIn, m_currentHandLayer);
                m_currentState = DriverAnimState.HandbrakeIn;
            }
        }

        private void GearUp()
        {
            if (m_shifterExists)
            {
                m_driverAnimator.Play(m_animStateGearSwitch, m_currentHandLayer);
                m_currentState = DriverAnimState.GearUp;
            }
        }

        private void GearDown()
        {
            if (m_shifterExists)
            {
                m_gearPrev = m_carGear;
                m_driverAnimator.Play(m_animStateGearSwitch, m_currentHandLayer);
                m_currentState = DriverAnimState.GearDown;
            }
        }

        private void SetIKParameters(AvatarIKGoal goal, float weight, Transform target, Vector3 positionOffset, Quaternion rotationOffset)
        {
            if (target == null)
            {
                m_driverAnimator.SetIKPositionWeight(goal, 0);
                m_driverAnimator.SetIKRotationWeight(goal, 0);

                m_driverAnimator.SetIKPosition(goal, Vector3.zero);
                m_driverAnimator.SetIKRotation(goal, Quaternion.identity);
            }
            else
            {
                m_driverAnimator.SetIKPositionWeight(goal, weight);
                m_driverAnimator.SetIKRotationWeight(goal, weight);

                var localRotation = target.rotation * rotationOffset;
                Vector3 position = target.position + localRotation * positionOffset;

                m_driverAnimator.SetIKPosition(goal, position);
                m_driverAnimator.SetIKRotation(goal, localRotation);
            }
        }

        private void OnAnimatorIK()
        {
            m_prevRightGearWeight = m_rightGearWeight;
            m_prevLeftGearWeight = m_leftGearWeight;

            if (m_isLeftHandAnimations == false && m_currentState != DriverAnimState.None)
            {
                AnimHand(out m_rightGearWeight, AvatarIKGoal.RightHand, m_rightHandGear, m_shifterTarget, m_handbrakeTarget);
            }
            else
            {
                m_rightGearWeight = 0;
                SetIKParameters(AvatarIKGoal.RightHand, 1.0f, m_steeringWheelTargetR, m_handTargetOffset, Quaternion.identity);
            }

            if (m_isLeftHandAnimations && m_currentState != DriverAnimState.None)
            {
                AnimHand(out m_leftGearWeight, AvatarIKGoal.LeftHand, m_leftHandGear, m_shifterTarget, m_handbrakeTarget);
            }
            else
            {
                m_leftGearWeight = 0;
                SetIKParameters(AvatarIKGoal.LeftHand, 1.0f, m_steeringWheelTargetL, m_handTargetOffset, Quaternion.identity);
            }

            if (m_outAnimStarted)
            { 
                if (m_rightGearWeight < 0.02f && m_isLeftHandAnimations == false ||
                    m_leftGearWeight < 0.02f && m_isLeftHandAnimations)
                {
                    m_currentState = DriverAnimState.None;

                    m_outAnimStarted = false;
                    m_handbrakeReached = false;
                }
            }
        }

        private void AnimHand(out float weight, AvatarIKGoal ikGoal, int animParam, Transform shifterTarget, Transform handbrakeTarget)
        {
            switch (m_currentState)
            {
                case DriverAnimState.GearUp:
                case DriverAnimState.GearDown:
                        {
                            weight = m_driverAnimator.GetFloat(animParam);
                            SetIKParameters(ikGoal, weight, shifterTarget, m_handTargetOffset, m_shifterRotationOffset);
                        }
                        break;
                case DriverAnimState.HandbrakeIn:
                case DriverAnimState.HandbrakeOut:
                        {
                            weight = m_driverAnimator.GetFloat(animParam);
                            SetIKParameters(ikGoal, weight, handbrakeTarget, m_handTargetOffset, m_handbrakeRotationOffset);
                        }
                        break;
                default:
                        {
                            weight = 0;
                        }
                        break;
            }
        }

        #endregion

        #region Checker
        private bool IsGearState()
        {
            return m_currentState == DriverAnimState.GearUp || m_currentState == DriverAnimState.GearDown;
        }
        #endregion

        #region Positioning
        private void UpdateDriverTransform()
        {
            if (m_rootTransform != null && m_driverTransform != null)
            {
                var rotation = m_rootTransform.rotation * Quaternion.Euler(m_rootRotationOffset);
                var position = m_rootTransform.position + rotation * m_rootPositionOffset;

                m_driverTransform.SetPositionAndRotation(position, rotation);
            }
        }
        #endregion

        #region Init
        public void Setup(Transform parent, Transform rootTransform)
        {
            m_rootTransform = rootTransform;
            UpdateDriverTransform();

            var ikTargets = parent.GetComponentsInChildren<DriverIKTarget>(true);
            Transform shifterTargetL = null;
            Transform shifterTargetR = null;
            Transform handbrakeTargetL = null;
            Transform handbrakeTargetR = null;
            Quaternion shifterRotationOffset = Quaternion.identity;
            Quaternion handbrakeRotationOffset = Quaternion.identity;
            foreach (var ikTarget in ikTargets)
            {
                switch (ikTarget.type)
                {
                    case DriverTargetType.ShifterTopGrip:
                    case DriverTargetType.Shifter:
                        AssignTarget(m_driverTransform, ikTarget, ref shifterTargetL, ref shifterTargetR, ref shifterRotationOffset);
                        break;
                    case DriverTargetType.Handbrake:
                        AssignTarget(m_driverTransform, ikTarget, ref handbrakeTargetL, ref handbrakeTargetR, ref handbrakeRotationOffset);
                        break;
                }
            }

            var targetAnimators = parent.GetComponentsInChildren<DriverTargetAnimator>(true);
            DriverLeverAnimator shifterAnimator = null;
            DriverLeverAnimator handbrakeAnimator = null;
            foreach (var targetAnimator in targetAnimators)
            {
                switch (targetAnimator.target)
                {
                    case DriverTargetType.ShifterTopGrip:
                    case DriverTargetType.Shifter:
                        shifterAnimator = targetAnimator.GetComponent<DriverLeverAnimator>();
                        break;
                    case DriverTargetType.Handbrake:
                        handbrakeAnimator = targetAnimator.GetComponent<DriverLeverAnimator>();
                        break;
                }
            }

            var steeringWheel = parent.GetComponentInChildren<DriverSteeringWheel>(true);

            // InitIKTargets works without a wheel, so only a wheel that is there is held straight meanwhile.
            var steeringWheelTransform = steeringWheel != null ? steeringWheel.transform : null;
            var steeringWheelRotation = Vector3.zero;
            if (steeringWheelTransform != null)
            {
                steeringWheelRotation = steeringWheelTransform.localEulerAngles;
                steeringWheelTransform.localEulerAngles = Vector3.zero;
            }

            InitIKTargets(steeringWheel,
            shifterAnimator, shifterTargetL, shifterTargetR, shifterRotationOffset,
            handbrakeAnimator, handbrakeTargetL, handbrakeTargetR, handbrakeRotationOffset);

            if (steeringWheelTransform != null)
            {
                steeringWheelTransform.localEulerAngles = steeringWheelRotation;
            }

            SetHeadRotation(0);
        }

        private static void AssignTarget(Transform origin, DriverIKTarget ikTarget, ref Transform leftHandTarget, ref Transform rightHandTarget, ref Quaternion rotationOffset)
        {
            switch (ikTarget.hand)
            {
                case DriverLimbType.Auto:
                    var originPosition = origin.position;
                    var targetPosition = ikTarget.transform.position;

                    if (Vector3.Dot(origin.right, targetPosition - originPosition) > 0)
                    {
                        rightHandTarget = ikTarget.transform;
                        if (ikTarget.type != DriverTargetType.ShifterTopGrip)
                        {
                            rotationOffset = Quaternion.AngleAxis(180.0f, Vector3.forward);
                        }
                    }
                    else
                    {
                        leftHandTarget = ikTarget.transform;
                    }
                    break;
                case DriverLimbType.LeftHand:
                    leftHandTarget = ikTarget.transform;
                    break;
                case DriverLimbType.RightHand:
                    rightHandTarget = ikTarget.transform;
                    break;
            }

            return;
        }
        #endregion

        private enum DriverAnimState
        {
            None,
            GearUp,
            GearDown,
            HandbrakeIn,
            HandbrakeOut
        }
    }
}
