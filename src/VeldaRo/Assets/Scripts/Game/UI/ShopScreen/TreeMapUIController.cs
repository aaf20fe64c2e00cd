/*
 * Shows which world the run is in. When a world loads, the screen is either labelled for boss
 * rush, or it lights one icon per world reached and sets that world's localized name. It listens
 * on the event bus from Awake until a run completes. After that, later world loads no longer
 * change it.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TreeMapUIController : UIScreen
{
    [SerializeField] LocalizeTM worldNameText;
    [SerializeField] List<GameObject> worldCountIcons;

    protected override void Awake()
    {
        base.Awake();

        // Subscribing in Awake rather than on enable lets the labels update even while the screen
        // is faded out.
        eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        // In boss rush the method returns before touching the icons or the world-name switch.
        if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            worldNameText.SetLocalizationKey("enterRun_bossRush_title");
            return;
        }

        // The loop runs worlds-completed plus one times, so the world being entered is counted
        // too. With 2 worlds completed, icons 0, 1 and 2 are turned on. The check below skips
        // indices beyond the icon list, and icons are only ever turned on here.
        for (int i = 0; i < RunManager.Instance.GetWorldsCompleted() + 1; i++)
        {
            if (i < worldCountIcons.Count)
            {
                worldCountIcons[i].SetActive(true);
            }
        }

        switch (eventData.WorldLoaded)
        {
            case World.Blood:
                worldNameText.SetLocalizationKey("world_blood");
                break;
            case World.Poison:
                worldNameText.SetLocalizationKey("world_toxic");
                break;
            case World.Laser:
                worldNameText.SetLocalizationKey("world_laser");
                break;
            case World.Nest:
                worldNameText.SetLocalizationKey("world_hive");
                break;
            case World.Dust:
                worldNameText.SetLocalizationKey("");
                break;
            case World.None:
                worldNameText.SetLocalizationKey("");
                break;
            case World.Final:
                worldNameText.SetLocalizationKey("world_virus");
                break;
            case World.Training:
                worldNameText.SetLocalizationKey("world_training");
                break;
        }
    }

    private void OnRunCompleted(OnRunCompleted eventData)
    {
        // Unsubscribing when the run ends freezes the display; OnDestroy unsubscribes again.
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }
}
