using UnityEngine;

/// <summary>
/// Posição de interesse para visitantes da loja. Guarda informação se já possuí visitante a visitar este ponto.
/// </summary>
public class TargetPoint : MonoBehaviour
{
    [SerializeField]
    private bool inUse;
    public bool InUse
    {
        get
        {
            return inUse;
        }

        set
        {
            inUse = value;
        }
    }
}
