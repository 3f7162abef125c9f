using System;
using System.Collections.Generic;
using Assets.Code.Screens.Forwarded;
using com.beltelor.LORVARELGame.Purchases;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code {
  /// <summary>
  /// A world's setup on its prefab: levels, cars, physics car, screens, camera and backdrop.
  /// Progress is saved under prefix, so two worlds with one prefix share it.
  /// </summary>
  public class WorldBinding : MonoBehaviour {
    public enum AchievementType { TIME, STAR, BACKFLIPS, FRONTFLIPS }

    [Serializable]
    public class Achievment {
      public AchievementType type;
      public int value;

      public string description() {
        switch (type) {
          case AchievementType.TIME: return $"Finish in {value} seconds";
          case AchievementType.STAR: return "Collect the star";
          case AchievementType.BACKFLIPS: return $"Do {value} backflips";
          case AchievementType.FRONTFLIPS: return $"Do {value} frontflips";
          default: throw new ArgumentOutOfRangeException();
        }
      }

      public override string ToString() => description();
    }

    [Serializable]
    public class LevelAchievments {
      public Achievment achievement1, achievement2;

      public override string ToString() => $"[{achievement1}, {achievement2}]";
    }

    /// <summary>The backdrop: a sprite, or a prefab when one is set.</summary>
    [Serializable]
    public class Background {
      public Sprite sprite;
      public GameObject prefab;

      public Either<Sprite, GameObject> value =>
        prefab ? Either<Sprite, GameObject>.Right(prefab) : Either<Sprite, GameObject>.Left(sprite);
    }

    [Serializable]
    public class TextStyle {
      public Color color = Color.white;
      public int fontSize;

      public void applyStyle(Text text) {
        text.color = color;
        if (fontSize > 0) text.fontSize = fontSize;
      }
    }

    public string prefix;
    public int numberOfLevels;
    public bool advancedMode, alwaysUnlocked;
    public float gravity = -9.81f;
    public Sprite playIcon;
    public IAP iapData;
    public CarSprites[] cars;
    public WorldCarType[] carSpriteTypes = { WorldCarType.Car };
    public BaseCar carPhysics;
    public LevelAchievments[] achievements;
    public LevelFinishedScreenBase finishScreenPrefab;
    public LevelSelectScreen levelSelectScreenPrefab;
    public Screens.PlayUI.PlayUI playUIPrefab;
    public float initialCameraZoom = -20, cameraSpeedZoom, cameraY, cameraMoveChangeSpeed = 5,
      cameraZoomChangeSpeed = 2, cameraFarClip = 1000, carZ;
    public Background backgroundEither;
    public TextStyle worldButtonTextStyle;
    public Color worldButtonLockEffectColor = Color.white;

    /// <summary>Guards the inspector data before the world's model reads it.</summary>
    public void init() {
      if (cars == null) cars = new CarSprites[0];
      if (carSpriteTypes == null || carSpriteTypes.Length == 0) carSpriteTypes = new[] { WorldCarType.Car };
    }

    public LevelAchievments getAchievements(LevelId id) => achievements[id.value];

    public string getLevelLabel(LevelNumber level) => $"{prefix} Level {level.value}";

    /// <summary>Each level is a scene of its own, named after the level's label.</summary>
    public SceneName getSceneName(LevelNumber level) => new SceneName(getLevelLabel(level));
  }
}
