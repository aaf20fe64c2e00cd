/*
 * A four-digit code puzzle. Each button reports its digit by position, and once every position
 * matches, the buttons are disabled, a sound plays, and the spark is shown and unlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class W3CampRoomController : RoomController {
    [SerializeField] List<CodeButton> buttons;
    [SerializeField] AudioEntity audioEntity;
    [SerializeField] GameObject questAssets, sparkAsset;

    int[] number;
    bool[] correctNum;
    
    public override void Create(int difficulty) {
        base.Create(difficulty);

        questAssets.SetActive(!AppController.Instance.GetProgressionManager().GetChallenges().IsUnlocked(1));

        number = new int[] { 7, 2, 9, 3 };
        // Every Create sets all four positions back to not matched.
        correctNum = new bool[4];
    }

    public void SetNumberResult(int id, int num) {
        // A wrong entry clears that position again. The id must be between 0 and 3.
        correctNum[id] = number[id] == num;

        for(int i = 0; i < correctNum.Length; i++) {
            if (!correctNum[i]) {
                return;
            }
        }

        CodeGuessed();
    }

    void CodeGuessed() {
        foreach(var b in buttons) {
            b.DisableInteractiveObject();
        }

        audioEntity.Play("codeGuessed");

        sparkAsset.SetActive(true);
        AppController.Instance.GetProgressionManager().GetChallenges().UnlockSpark();
    }
}
