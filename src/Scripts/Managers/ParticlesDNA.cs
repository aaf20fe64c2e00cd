using Dorradex.Managers;
using UnityEngine;

// The cells/DNA samples that fly to the player: they show the amount and credit it to the run
public class ParticlesDNA : MonoBehaviour
{
    [SerializeField] private CurrencyType currency;
    [SerializeField] private int maxParticles = 30;

    public void Activate(int amount)
    {
        ParticleSystem.MainModule main = GetComponent<ParticleSystem>().main;
        main.maxParticles = Mathf.Clamp(amount, 0, maxParticles);

        ProgressionManager progression = AppController.Instance.GetProgressionManager();
        if (currency == CurrencyType.Cells) progression.EarnCells(amount);
        else progression.EarnRunDNA(amount);
    }
}
