// A stand-in for Cinemachine, not the real library: a virtual camera that holds its pipeline stages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine;

public class CinemachineComponentBase { }

public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
{
    public float m_AmplitudeGain;
}

public class CinemachineVirtualCamera : MonoBehaviour
{
    private readonly List<CinemachineComponentBase> _stages = new List<CinemachineComponentBase>();

    public T AddCinemachineComponent<T>() where T : CinemachineComponentBase, new()
    {
        var stage = new T();
        _stages.Add(stage);
        return stage;
    }

    public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => _stages.OfType<T>().FirstOrDefault();
}
