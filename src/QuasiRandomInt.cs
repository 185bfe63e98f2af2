/*
 * Picks indices by weight while making recent picks less likely. Each Generate resets the picked
 * weight to its base, raises every other weight by loss times its base, clamps them to 0..1 and
 * rescales so the weights sum to 1. Reset restores the base weights.
 */
using System;
using UnityEngine;

public class QuasiRandomInt
{
    private float[] _probabilities;
    private float[] _base;
    private float _loss;
    private int _count;

    public QuasiRandomInt(int count, float loss)
    {
        _probabilities = new float[count];
        _base = new float[count];
        _loss = loss;
        _count = count;
    }

    public void SetInitial(int index, float probability)
    {
        _probabilities[index] = _base[index] = probability;
    }

    public void Reset()
    {
        for (var i = 0; i < _count; i++) {
            _probabilities[i] = _base[i];
        }
    }

    /// <summary>
    /// With three weights at 1/3 and loss 0.3, picking 0 gives 1/3, 0.433 and 0.433, which
    /// normalize to 0.278, 0.361 and 0.361.
    /// </summary>
    public int Generate()
    {
        var random = UnityEngine.Random.value;
        var index = _probabilities.Length - 1;
        for (var i = 0; i < _probabilities.Length; i++) {
            if (random < _probabilities[i]) {
                _probabilities[i] = _base[i];
                index = i;
                break;
            }
            random -= _probabilities[i];
        }
        var sum = 0.0f;
        for (var i = 0; i < _probabilities.Length; i++) {
            if (i != index) {
                _probabilities[i] += _loss * _base[i];
            }
            _probabilities[i] = Mathf.Clamp(_probabilities[i], 0.0f, 1.0f);
            sum += _probabilities[i];
        }
        sum = 1.0f / sum;
        for (var i = 0; i < _probabilities.Length; i++) {
            _probabilities[i] *= sum;
        }
        return index;
    }
}
