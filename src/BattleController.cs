/*
 * Runs a two-sided battle on a nine-cell grid, where the player and an opponent take turns
 * claiming cells. Init sets up both players, the grid and the first mover. Each move then goes
 * through RunTurn: a cell that completes a strike line fires the strike, one that completes a
 * style shape fires the style, and otherwise the cell's own Attack or Mana action applies. The
 * move is then handed to RunTurnEnd and PrepareNextTurn, which advance the turn and round,
 * re-apply spells and ongoing routines at each new round, and refill the grid once it is used up.
 * They then unlock the grid for the player or let GetAICell choose a cell. CheckVictory ends the
 * battle, and BattleEnd and BattleEndCallback apply rewards and return to the previous location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Controller;
using WorkingHero.Helper;

public class BattleController : MonoBehaviour {
	#region SerializeField
	/// <summary>
	/// Overwritten in Init with the GameController on this same GameObject, so an inspector value
	/// does not survive Init.
	/// </summary>
	public GameController gameController;
	public UILabel roundLabel;
	public GameObject objBattleEnd;

	/// <summary>
	/// With this off, opponent turns are not chosen here and the grid is left open. A click then
	/// plays as the opponent, because RunTurn picks the acting side from selfSide alone.
	/// </summary>
	public bool runAI = true;
	public bool isBattleEnd = false;
	public bool isQuitBattle = false;
	private int _round;
	/// <summary>
	/// Counts moves from 1 across both sides, and every two moves make a round (see RunTurnEnd).
	/// </summary>
	public int turn = 1;
	private bool _selfSide;

	public Player self;
	public UISprite[] selfStyleSlots;
	public UIProgressBar selfHealthBar;
	public UIProgressBar selfManaBar;
	public UILabel selfHealthLabel;
	public UILabel selfManaLabel;

	public Player opponent;
	public UISprite[] opponentStyleSlots;
	public UIProgressBar opponentHealthBar;
	public UIProgressBar opponentManaBar;
	public UISprite opponentCharacter;
	public TweenFill opponentHealthBarTween;
	public TweenFill opponentManaBarTween;
	public UISprite opponentHealthBarSprite;
	public UISprite opponentManaBarSprite;

	public CellHelper[] cellHelpers;
	public GameObject gridMask;

	public UILabel lblLocation;
	public UILabel lblTitle;

	public BattleUIHelper gridHelper;
	public StartBattleHelper startBattleHelper;
	public BattleRoundHelper RoundHelper;

	public BattleSkillEffectHelper battleSkillEffectHelper;
	public BattleAttackEffectHelper battleAttackEffectHelper;

	List<CellHelper> strikeCells = new List<CellHelper>();
	List<CellHelper> styleCells = new List<CellHelper>();

	List<CellHelper> enemyStrikeCells = new List<CellHelper>();
	List<CellHelper> enemyStyleCells = new List<CellHelper>();

	public BattleSoundController battleSoundController;
	public ButtonSoundController buttonSoundController;

	/// <summary>
	/// Blocks a second click from starting another turn. It is cleared only when StartGridMask
	/// finishes fading the mask in.
	/// </summary>
	bool pressedCell = false;

	/// <summary>
	/// Invoked once the battle-end notices have run, depending on the result (see
	/// BattleEndCallback).
	/// </summary>
	public Action victoryCallback;
	public Action defeatCallback;
	#endregion

	#region GridPatternPool
	public enum CellActions {
		Attack,
		Mana,
		None,
		Strike
	}

	[Serializable]
	public class UIAtlasDictionary {
		public string key;
		public UIAtlas value;
	}
	
	[SerializeField] 
	private List<UIAtlasDictionary> NpcAtlas;
	public Dictionary<string, UIAtlas> npcAtlas;

	/// <summary>
	/// Candidate layouts for the nine cells, each listing how many Attack, Mana and None cells a
	/// fresh grid gets. For example, the first is 5 Attack, 3 Mana and 1 None. SetGridCells
	/// shuffles one of them over the cells.
	/// </summary>
	List<CellActions[]> CellActionsList = new List<CellActions[]>() {
		new CellActions[] {
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Attack,CellActions.Attack,CellActions.Mana,
			CellActions.Mana,CellActions.Mana,CellActions.None
		},
		new CellActions[] {
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Mana,CellActions.Mana,CellActions.None
		},
		new CellActions[] {
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Attack,CellActions.Attack,CellActions.Mana,
			CellActions.Mana,CellActions.None,CellActions.None
		},
		new CellActions[] {
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Attack,CellActions.Mana,CellActions.Mana,
			CellActions.Mana,CellActions.None,CellActions.None
		},
		new CellActions[] {
			CellActions.Attack,CellActions.Attack,CellActions.Attack,
			CellActions.Attack,CellActions.Mana,CellActions.Mana,
			CellActions.None,CellActions.None,CellActions.None
		}
	};

	/// <summary>
	/// Setting the round also copies it to both players, so anything reading Player.round stays in
	/// step with the battle.
	/// </summary>
	public int round {
		get {
			return _round;
		} set {
			_round = value;
			self.round = _round;
			opponent.round = _round;
		}
	}

	public bool selfSide {
		get {
			return _selfSide;
		} set {
			_selfSide = value;
		}
	}
	#endregion

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

	#region BattleSetup
	/// <summary>
	/// The order matters here. Atlas lookup needs npcAtlas built first, InitPlayer must give each
	/// player its style slots before ResetBattle lays out the slots, and ResetBattle decides
	/// selfSide before the start effect's callback reads it.
	/// </summary>
	public void Init(Player opponent) 
	{
		StartCoroutine(StartGridMask());
		gameController = gameObject.GetComponent<GameController>();
		self = gameController.player;
		this.opponent = opponent;

		lblLocation.text = opponent.name;
		lblTitle.text = opponent.title;

		npcAtlas = new Dictionary<string, UIAtlas>();
		foreach (UIAtlasDictionary atlasDictionary in NpcAtlas)
		{
			npcAtlas.Add(atlasDictionary.key, atlasDictionary.value);	
		}
		this.opponentCharacter.atlas = npcAtlas[opponent.Get<string>("atlas")];
		this.opponentCharacter.spriteName = opponent.Get<string>("sprite");

		InitPlayer(self, selfStyleSlots);
		InitPlayer(this.opponent, opponentStyleSlots);
		InitGrid();
		ResetBattle();

		//帷幕
		StartCoroutine(gameController.BlackMask(false, 0.2f));
		//戦闘開始表現
		StartCoroutine(BattleStartEffect(() => {
			///AIの先手
			if (!selfSide && runAI) {
				RunTurnAI();
			} else {
				StartCoroutine(StopGridMask());
			}
		}));

		// These resets run before the callback above fires, because BattleStartEffect yields on
		// its first WaitForSeconds before calling onFinish.
		this.styleCells = new List<CellHelper>();
		this.strikeCells = new List<CellHelper>();
		this.enemyStyleCells = new List<CellHelper>();
		this.enemyStrikeCells = new List<CellHelper>();
		pressedCell = false;
	}

	/// <summary>
	/// Shows the battle-start helper for as many seconds as its Play returns, then hides and resets
	/// it before handing control to onFinish.
	/// </summary>
	IEnumerator BattleStartEffect(Action onFinish) 
	{
		//遷移
		this.startBattleHelper.Reset();
		startBattleHelper.gameObject.SetActive(true);
		yield return new WaitForSeconds(this.startBattleHelper.Play());
		startBattleHelper.gameObject.SetActive(false);
		this.startBattleHelper.Reset();

		onFinish();
	}

	/// <summary>
	/// Only NPCs are healed to full, so the player enters with whatever health they had. Mana
	/// starts at a fifth of max with integer division: manaMax 54 gives 10.
	/// </summary>
	void InitPlayer(Player player, UISprite[] styleSlots) {
		player.styleSlots = styleSlots;
		if (player.isNPC) {
			player.health = player.healthMax;
		}
		player.mana =  player.manaMax / 5;
		player.tackleCurrent = 0;
		this.ResetBuffer(player);
		player.ResetSelectedStyles();
		player.ResetSelectedSpell();
	}

	void InitGrid() {
		foreach (var cell in cellHelpers) {
			cell.Init();
			
			// NGUI's EventDelegate binds to the method by its name string, so renaming OnCellClick
			// breaks the click silently. Assigning a new list replaces any earlier handlers, so
			// repeated InitGrid calls do not stack them.
			EventDelegate onClickDelegate = new EventDelegate(this, "OnCellClick");
			onClickDelegate.parameters[0] = new EventDelegate.Parameter(cell);
			
			EventDelegate onButtonOK = new EventDelegate(this.buttonSoundController, "PlayBtnOK");
			cell.trigger.onClick = new List<EventDelegate> { onClickDelegate, onButtonOK };
		}
	}

	public void ResetBattle() {
		this.SetGridCells();
		this.isBattleEnd = false;
		this.isQuitBattle = false;
		gameController.noticeHelper.enabled = false;
		// Setting round through the property also resets both players' round to 1.
		this.round = 1;
		this.roundLabel.text = "第 " + round.ToString() + " 回";
		this.turn = 1;
		objBattleEnd.SetActive(false);
		this.UpdateBars();

		ResetStyleSlots();

		// Spells are applied once here for the opening round. PrepareNextTurn re-applies them at
		// each later round.
		RunSpell(self, opponent);
		RunSpell(opponent, self);

		// InitTackle reads tackleExtra after RunSpell has run, so whatever the spells leave in it
		// counts toward the first total.
		InitTackle(self);
		InitTackle(opponent);
		// SetSelfSide is called only here and when the grid is refilled. Between those calls,
		// RunTurn simply alternates sides.
		this.SetSelfSide();

		this.BattleReport();
	}

	/// <summary>
	/// Seeds the running tackle total only when it is zero, as InitPlayer leaves it. For example,
	/// tackle 12 and tackleExtra 3 give 15.
	/// </summary>
	void InitTackle(Player player) {
		if (player.tackleCurrent == 0) {
			player.tackleCurrent += player.tackle + player.tackleExtra;
		}
	}

	void ResetStyleSlots() {
		ResetPlayerStyleSlots(this.self);
		ResetPlayerStyleSlots(this.opponent);
	}

	/// <summary>
	/// On a grid numbered 1 to 9 row by row, these are the three rows, three columns and two
	/// diagonals a strike must complete.
	/// </summary>
	static List<List<int>> baseStrikePatterns = new List<List<int>>() {
		new List<int>() {1,2,3}, new List<int>() {4,5,6}, new List<int>() {7,8,9},
		new List<int>() {1,4,7}, new List<int>() {2,5,8}, new List<int>() {3,6,9},
		new List<int>() {1,5,9}, new List<int>() {3,5,7}
		};

	/// <summary>
	/// Three-cell style shapes in their unrotated form. ResetPlayerStyleSlots picks one per slot
	/// and rotates it.
	/// </summary>
	static List<List<int>> baseStylesPatterns = new List<List<int>>() {
		new List<int>() {1, 3, 7}, new List<int>() {1, 3, 5}, new List<int>() {1, 2, 4},
		new List<int>() {2, 4, 5}, new List<int>() {1, 2, 5}, new List<int>() {1, 3, 4},
		new List<int>() {1, 3, 6}, new List<int>() {1, 2, 8}, new List<int>() {2, 3, 8}
	};
	
	void ResetPlayerStyleSlots(Player player) {
		player.ResetSelectedStyles();
		int idx = 0;
        int orientationRand = 0;
        string patternName = string.Empty;
		List<int> pattern = new List<int>();
		for (int i = 0; i < 3; i++) {
			// Retries until shape name plus orientation differs from every slot's current name.
			// That includes slots not yet reassigned in this call, which still carry names from an
			// earlier reset. Shape {1,3,7} turned twice is named "1372".
			do {
				idx = UnityEngine.Random.Range(0, baseStylesPatterns.Count);
				orientationRand = UnityEngine.Random.Range(0, 4);
				pattern = new List<int>(baseStylesPatterns[idx]);
				patternName = GetPatternString(pattern);
			} while (player.styleSlots.Any(x => x.gameObject.name == patternName + orientationRand.ToString()));
			
			player.styleSlots[i].gameObject.name = patternName + orientationRand.ToString();
			player.styleSlots[i].spriteName = patternName;
			// The rotation is reset to identity first, so the -90 degree steps do not add up
			// across resets.
			player.styleSlots[i].transform.rotation = new Quaternion();
			player.styleSlots[i].transform.Rotate(0, 0, -90 * orientationRand);

			if (i >= player.selectedStyles.Count) {
				player.styleSlots[i].gameObject.SetActive(false);
			} else {
				player.styleSlots[i].gameObject.SetActive(true);
				// The shape is rotated in place on a copy, so baseStylesPatterns itself is never
				// changed.
				SetPatternRotation(pattern, orientationRand);
				player.selectedStyles[i].pattern = new List<int>(pattern);
				player.selectedStyles[i].patternOrientation = orientationRand;
			}
		}
	}
	#endregion

	#region Tackle
	/// <summary>
	/// Clears the old highlights and cell lists, then masks the grid so no further clicks land
	/// while the turn plays out.
	/// </summary>
	public void OnCellClick(CellHelper cell) {
		if (pressedCell) {
			return;
		}
		pressedCell = true;

		ResetMarkers();
		strikeCells.RemoveRange(0, strikeCells.Count);
		styleCells.RemoveRange(0, styleCells.Count);
		enemyStrikeCells.RemoveRange(0, enemyStrikeCells.Count);
		enemyStyleCells.RemoveRange(0, enemyStyleCells.Count);
		StartCoroutine(StartGridMask());

		StartCoroutine(RunTurn(cell));
	}

	/// <summary>
	/// Plays one move for whichever side selfSide names. The cell's state is read before being
	/// overwritten with the owner, because that original Attack, Mana or None value decides the
	/// normal action later and is stored as lastCellAction.
	/// </summary>
	IEnumerator RunTurn(CellHelper cell) 
	{
		if (isBattleEnd) {
			yield break;
		}

		Player attacker = this.selfSide ? this.self : this.opponent;
		Player defender = this.selfSide ? this.opponent : this.self;

		//GridCell
		//Change CellState
		cell.GetComponent<UISprite>().enabled = false;
		CellHelper.States cellState = cellHelpers[cell.cellIndex - 1].state;
		cellHelpers[cell.cellIndex - 1].state = selfSide ? CellHelper.States.Self : CellHelper.States.Opponent;

		//Cell攻撃表現
		UITweener[] tweens = cell.gameObject.GetComponents<UITweener>();
		// Waits for the longest tween, taking its duration plus delay, before any combat is
		// resolved.
		float waitseconds = 0;
		foreach (var tween in tweens) {
			tween.ResetToBeginning();
			tween.PlayForward();

			waitseconds = Math.Max(waitseconds, tween.duration + tween.delay);
		}

		cell.GetComponent<UISprite>().enabled = true;
		yield return new WaitForSeconds(waitseconds);

		// Both nets are clamped to 0–85 and at most one is above zero. For example, hitrate 60
		// against dodge 20 gives hitrateNet 40 and dodgeNet 0. Both rolls land in 1–100, so a
		// hitrate roll of 40 or less sets explodeCurrent to explode plus explodeExtra, while a
		// higher roll leaves it at 100, the plain multiplier. A dodgeNet of 0 can never be dodged.
		int hitrateNet = Math.Max(0, Math.Min(85, attacker.hitrateCurrent - defender.dodgeCurrent));
		int dodgeNet = Math.Max(0, Math.Min(85, defender.dodgeCurrent - attacker.hitrateCurrent));
		int hitrateRand = UnityEngine.Random.Range(0, 100) + 1;
		int dodgeRand = UnityEngine.Random.Range(0, 100) + 1;

		//Attakcer爆発状態管理
		if (hitrateRand > hitrateNet) {
			attacker.explodeCurrent = 100;
		} else {
			UnityEngine.Debug.Log("Attacker: " + (selfSide ? "Self" : "Opponent") + " Exploded!!!");
			attacker.explodeCurrent = attacker.explode + attacker.explodeExtra;
		}

		//ストライク発動
		if (CheckStrike(cell, attacker)) {
			Debug.Log("Attacker: " + (selfSide ? "Self" : "Opponent") + " Strike");

			if (selfSide) {
				yield return StartCoroutine(StartSkillEffect(attacker.strike.id));
			} else {
				yield return StartCoroutine(StartSkillEffect(attacker.strike.id));
			}

			// Mana is taken after the effect plays. CheckStrike has already confirmed the attacker
			// can afford it.
			attacker.mana -= attacker.strike.GetManaRequired();
			//クリーンヒット
			if (attacker.strike.ignoreDodge || dodgeRand > dodgeNet) {
				int beforeHealth = defender.health;
				this.RunStyle(attacker, defender, attacker.strike);
				// Damage is measured as the change in health, because the strike's routines and
				// operations alter health themselves rather than returning a number.
				int damage = beforeHealth - defender.health;
				if (damage > 0 ) {
					// Only the explosion roll above lifts explodeCurrent past 100, so this picks
					// the bigger hit effect exactly when that roll succeeded.
					if (attacker.explodeCurrent > 100) {
						yield return StartCoroutine(StartExplodeAttackEffect(damage.ToString()));
					} else {
						yield return StartCoroutine(StartAttackEffect(damage.ToString()));
					}
				}
			} else {//クリーンヒットしてもみかわしされてしまう
				Debug.Log("Defender: " + (!selfSide ? "Self" : "Opponent") + " Dodged!!!");
				yield return StartCoroutine(StartMissEffect());
			}
		}
		//スタイル発動
		else {
			Style style = CheckStyle(cell, attacker);
			if (style != null && attacker.mana >= style.GetManaRequired()) {
				Debug.Log("Attacker: " + (selfSide ? "Self" : "Opponent") + " Style");
				// The slot index is found with IndexOf, because styleSlots and selectedStyles are
				// kept in the same order by ResetPlayerStyleSlots.
				attacker.styleSlots[attacker.selectedStyles.IndexOf(style)].GetComponent<TweenAlpha>().PlayForward();

				yield return new WaitForSeconds(attacker.styleSlots[attacker.selectedStyles.IndexOf(style)].GetComponent<TweenAlpha>().duration);

				if (selfSide) {
					yield return StartCoroutine(StartSkillEffect(style.id));
				} else {
					yield return StartCoroutine(StartSkillEffect(style.id));
				}
					
				attacker.mana -= style.GetManaRequired();
				//クリーンヒット
				if (style.ignoreDodge || dodgeRand > dodgeNet) {
					int beforeHealth = defender.health;
					this.RunStyle(attacker, defender, style);
					int damage = beforeHealth - defender.health;
					if (damage > 0 ) {
						if (attacker.explodeCurrent > 100) {
							yield return StartCoroutine(StartExplodeAttackEffect(damage.ToString()));
						} else {
							yield return StartCoroutine(StartAttackEffect(damage.ToString()));
						}
					}
				}
				//クリーンヒットしてもみかわしされてしまう
				else {
					Debug.Log("Defender: " + (!selfSide ? "Self" : "Opponent") + " Dodged!!!");
					yield return StartCoroutine(StartMissEffect());
				}
			}
			//通常攻撃 or マナ発動 or 何もなし
			else {
				Debug.Log("Attacker: " + (selfSide ? "Player" : "Opponent") + " Normal");
				// Uses the state captured before the cell was claimed. A None cell does nothing.
				switch (cellState) {
					case CellHelper.States.Attack: 
						if (dodgeRand > dodgeNet) {
							// Scales attack by explodeCurrent as a percentage and rounds half to
							// even. For example, attack 23 at 150 gives 34.5, which rounds to 34.
							// Defense and shield are not read on this path.
							int damage = (int)Math.Round(attacker.attackCurrent * attacker.explodeCurrent / 100f);
							int beforeHealth = defender.health;
							defender.health -= damage;
							int delta = beforeHealth-defender.health;
							if (damage > 0) {
								if (attacker.explodeCurrent > 100) {
									yield return StartCoroutine(StartExplodeAttackEffect(delta.ToString()));
								} else {
									yield return StartCoroutine(StartAttackEffect(delta.ToString()));
								}
							}
						} else {
							Debug.Log("Defender: " + (!selfSide ? "Self" : "Opponent") + " Dodged!!!");
							yield return StartCoroutine(StartMissEffect());
							//ダメージ０、ミス表示
						}
						break;
					case CellHelper.States.Mana:
						// Adds a fifth of max mana with integer division. No cap against manaMax
						// is applied here.
						int manaGain = attacker.manaMax / 5;
						attacker.mana += manaGain;
						if (selfSide) {
							yield return StartCoroutine(StartManaEffect(manaGain.ToString()));
						} else {
							yield return StartCoroutine(StartManaEffect(manaGain.ToString()));
						}
						break;
					default:
						break;
				}
			}
		}
		{
			// Runs whichever branch was taken. It records the claimed cell for later pattern
			// checks, then flips the side before RunTurnEnd, so PrepareNextTurn sees the next
			// mover.
			attacker.cellPattern.Add(cell.cellIndex);
			attacker.lastCellAction = (int)cellState;

			this.selfSide = !this.selfSide;	

			RunTurnEnd();
		}
	}

	/// <summary>
	/// The same entry as OnCellClick for the opponent, but it leaves pressedCell alone.
	/// </summary>
	void RunTurnAI() {
		StartCoroutine(StartGridMask());
		strikeCells.RemoveRange(0, strikeCells.Count);
		styleCells.RemoveRange(0, styleCells.Count);
		enemyStrikeCells.RemoveRange(0, enemyStrikeCells.Count);
		enemyStyleCells.RemoveRange(0, enemyStyleCells.Count);
		CellHelper cell = GetAICell();
		StartCoroutine(RunTurn(cell));
	}

	/// <summary>
	/// Picks from cells whose collider is still enabled, shuffled once. One 0–99 roll is shared by
	/// three tiers whose thresholds depend on opponent.ai: first block a cell that would complete
	/// the player's strike or style, then complete the opponent's own, then prefer the lowest
	/// numeric cell state. For example, ai 1 rolling 20 skips the first tier (needs under 15) and
	/// enters the second (under 30).
	/// </summary>
	CellHelper GetAICell() {
		System.Random rng = new System.Random();
		var AICells = cellHelpers.Where(c => c.boxCollider.enabled).OrderBy(a => rng.Next()).ToList();
		int randInt = UnityEngine.Random.Range (0, 100);

		//ストライクを狙った結果100姿勢を崩して後出しストライクしてくる。
		if (this.opponent.ai == 3 && randInt < 70 || this.opponent.ai == 2 && randInt < 20 || this.opponent.ai == 1 && randInt < 15 || this.opponent.ai == 0 && randInt < 15) {
			// This tier checks the player's patterns but runs while selfSide is false, so any
			// match is written into the enemy highlight lists. RunTurn re-checks the chosen cell
			// before those lists are used.
			foreach (var cell in AICells) {
				if (CheckStrike(cell, self)) {
					return cell;
				}
			}

			foreach (var cell in AICells) {
				if (CheckStyle(cell, self) != null) {
					return cell;	
				}
			}
		}

		if (this.opponent.ai == 3 && randInt < 90 || this.opponent.ai == 2 && randInt < 90 || this.opponent.ai == 1 && randInt < 30 || this.opponent.ai == 0 && randInt < 30) {
			//Style発動させると勝つ場合 ストライク確定になってもかのうせいあり。
			foreach (var cell in AICells) {
				if (CheckStrike(cell, opponent)) {
					return cell;
				}
			}

			foreach (var cell in AICells) {
				if (CheckStyle(cell, opponent) != null) {
					return cell;	
				}
			}
		}

		// OrderBy is stable, so cells with the same state keep the shuffled order, and ties are
		// broken at random. For ai 2 and 3 this tier always matches, so the fully random branch
		// below is reached only by ai 0 or 1 rolling high, or by other ai values.
		if (this.opponent.ai == 3 && randInt < 100 || this.opponent.ai == 2 && randInt < 100 || this.opponent.ai == 1 && randInt < 90 || this.opponent.ai == 0 && randInt < 50 ) {
			return AICells.OrderBy(a => rng.Next()).OrderBy(c => (int)c.state).FirstOrDefault();
		}
		//完全ランダム
		{
			// A uniform pick from the candidates.
			randInt = UnityEngine.Random.Range (0, AICells.Count());
			return AICells.Skip(randInt).Take(1).FirstOrDefault();
		}
	}
	#endregion

	#region Operation
	/// <summary>
	/// Bars are updated and victory is checked before the turn counter moves, so a finishing blow
	/// ends the battle without starting another turn.
	/// </summary>
	public void RunTurnEnd() {
		this.UpdateBars();
		this.CheckVictory();
		if (isBattleEnd) {
			return;
		}

		this.turn++;
		// The round is derived from the turn: turns 1–2 are round 1, 3–4 round 2, and turn 5 gives
		// (5-1)/2+1 = 3. The label changes inside the round banner's callback.
		if (this.round != (this.turn - 1) / 2 + 1) {
			this.round = (this.turn - 1) / 2 + 1;
			StartCoroutine(RoundHelper.Play(() => {
				roundLabel.text = "第 " + round.ToString() + " 回";
			}));
		}

		StartCoroutine(this.PrepareNextTurn());

		this.BattleReport();
	}

	void CheckVictory() {
		if (isBattleEnd) {
			return;
		}
		// A quit or a draw at zero health counts as defeat: victory needs the opponent at zero
		// and the player above it.
		if (self.health <= 0 || this.isQuitBattle || opponent.health <= 0) {
			bool isVictory = opponent.health <= 0 && self.health > 0;
			// Expects children named "Victory" and "Defeated" under objBattleEnd. One is shown and
			// the other hidden.
			GameObject objResult = this.objBattleEnd.transform.FindChild(isVictory ? "Victory" : "Defeated").gameObject;
			this.objBattleEnd.transform.FindChild(isVictory ? "Defeated" : "Victory").gameObject.SetActive(false);
			objResult.SetActive(true);
			// Stops the background music and any pending PlayBattleBgSound Invoke calls, so none
			// of them restarts over the result screen.
			var audioSource = this.gameController.gameObject.GetComponent<AudioSource>();
			audioSource.Stop();
			CancelInvoke("PlayBattleBgSound1");
			CancelInvoke("PlayBattleBgSound2");
			this.objBattleEnd.SetActive(true);
			this.isBattleEnd = true;
			// Setting isBattleEnd first makes later CheckVictory calls, including those passed
			// into routines, return at once.
			StartCoroutine(BattleEnd(isVictory, objResult.GetComponent<BattleEndEffectHelper>().Play()));
		}
	}

	bool quitBattleClicked = false;

	/// <summary>
	/// Quitting takes two presses. The first shows a notice whose callback clears the flag one
	/// second later, and a second press before then marks the quit and runs CheckVictory, which
	/// treats it as defeat.
	/// </summary>
	public void QuitBattle() {
		if (quitBattleClicked) {
			this.isQuitBattle = true;
			CheckVictory();
		} else {
			this.quitBattleClicked = true;
			Action callback = delegate {
				base.Invoke("ResetQuitBattle", 1);
			};
			gameController.noticeHelper.enabled = true;
			gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("quitBattle"), callback);
			gameController.noticeHelper.enabled = false;
		}
	}

	void ResetQuitBattle() {
		this.quitBattleClicked = false;
	}

	IEnumerator BattleEnd(bool isVictory, float waitseconds) 
	{
		// Starts 0.2 seconds before the result effect's reported length ends, so the mask begins
		// fading back as the effect finishes.
		yield return new WaitForSeconds(waitseconds - 0.2f);
		StartCoroutine(StopGridMask());
		self.exposure += 1;
		// Integer steps: opponent experience 50, mind 20 and extra 10 give 50 * 120 / 100 = 60,
		// then 60 * 110 / 100 = 66. The victory notice below shows the same number.
		int experienceGained = opponent.experience * (self.mind + 100) / 100 * (gameController.player.battleExperiencePercentExtra + 100) / 100;
		// Exposure rises on every outcome. Experience is granted only on victory, while mood and
		// fitness change on both outcomes by the player's own per-result amounts.
		if (isVictory) {
			self.mood += self.moodBattleVictory;
			self.experience += experienceGained;
			self.fitness += self.fitnessBattleVictory;
		} else {
			self.mood += self.moodBattleDefeat;
			self.experience = self.experience;
			self.fitness += self.fitnessBattleDefeat;
		}

		// The notices are queued on noticeHelper. Only the last one carries the callback that
		// moves on to BattleEndCallback.
		gameController.noticeHelper.enabled = true;
		gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("battleEnd1"), (string)null, 1);
		gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("exposure"), "+1", 1);

		Action battleEndCallback = delegate {
			BattleEndCallback(isVictory);
		};

		if (isVictory) {
			gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("experience"), battleEndCallback, "+" + experienceGained.ToString(), 1);
		} else {
			gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("battleEnd2"), battleEndCallback, (string)null, -1);
		}
	}


	/// <summary>
	/// Clears both players' temporary stats and the header labels, then returns to the stored
	/// location, with Office used for any other value.
	/// </summary>
	void BattleEndCallback(bool isVictory) {
		this.ResetBuffer(self);
		this.ResetBuffer(opponent);

		lblLocation.text = string.Empty;
		lblTitle.text = string.Empty;

		switch(gameController.location) {
			case GameController.Locations.Home:
				gameController.GoHome();
				break;
			case GameController.Locations.Field:
				gameController.GoField();
				break;
			case GameController.Locations.Office:
				gameController.GoOffice();
				break;
			default:
				gameController.GoOffice();
				break;
		}

		gameController.topBar.SetActive(true);

		if (isVictory) {
			ExecuteCallback(victoryCallback);
		} else {
			gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("battleEnd3"));
			gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("battleEnd4"), delegate {
				ExecuteCallback(defeatCallback);
			});
		}

		// Health is floored at a percentage of max after the battle. For example, healthMax 200 at
		// 10 percent leaves at least 20.
		self.health = Math.Max(self.health, self.healthMax * self.healthMinPercentOnBattleFinish / 100);
		this.isBattleEnd = false;
	}
	#endregion

	#region Animations
	/// <summary>
	/// Only the opponent's bars are tweened here, from their current fill to the new ratio. For
	/// example, health 30 of 120 targets 0.25.
	/// </summary>
	void UpdateBars() {
		opponentHealthBarTween.from = opponentHealthBarSprite.fillAmount;
		opponentHealthBarTween.to = (float)opponent.health / (float)opponent.healthMax;
		opponentHealthBarTween.ResetToBeginning();
		opponentHealthBarTween.PlayForward();
		opponentManaBarTween.from = opponentManaBarSprite.fillAmount;
		opponentManaBarTween.to = (float)opponent.mana / (float)opponent.manaMax;
		opponentManaBarTween.ResetToBeginning();
		opponentManaBarTween.PlayForward();
	}

	/// <summary>
	/// An odd turn here means a new round has begun. Buffers are cleared first so that spells
	/// rebuild their extras from zero, and then the strike and style routines already in effect run
	/// for both sides.
	/// </summary>
	IEnumerator PrepareNextTurn() {
		if (this.turn % 2 == 1) {
			ResetBuffer(self);
			ResetBuffer(opponent);
			RunSpell(self, opponent);
			RunSpell(opponent, self);
			RunStyleRoutine(self, opponent);
			RunStyleRoutine(opponent, self);
		}

		// With no enabled collider left, the grid animates out, gets a fresh layout and a new
		// first mover from the tackle totals, and animates back in.
		if (cellHelpers.Where(c => c.boxCollider.enabled).Count() == 0) {
			battleSoundController.PlayTurnPlayer3();
			this.gridHelper.Play();
			yield return new WaitForSeconds(0.6f);
			this.SetGridCells();
			this.SetSelfSide();
			this.gridHelper.PlayReverse();
			yield return new WaitForSeconds(0.6f);
		} else {
			yield return new WaitForSeconds(0.3f);
		}
		StartCoroutine(StopGridMask());

		// On the player's turn, SetMarker may point out a style they can complete. On the
		// opponent's turn, the AI plays only when runAI is on.
		if (selfSide) {
			SetMarker();
			battleSoundController.PlayTurnPlayer();
		} else {
			if (runAI) {
				RunTurnAI();
			}
		}
	}

	/// <summary>
	/// Clears only the per-round extras. Base stats, health, mana and tackleCurrent are left as
	/// they are.
	/// </summary>
	void ResetBuffer(Player player) {
		player.attackExtra = 0;
		player.defenseExtra = 0;
		player.shieldExtra = 0;
		player.dodgeExtra = 0;
		player.hitrateExtra = 0;
		player.explodeExtra = 0;
		player.tackleExtra = 0;
	}

	/// <summary>
	/// Operations always run, while routines run only if every condition validates. A failing
	/// condition returns before UpdateBars.
	/// </summary>
	void RunSpell(Player attacker, Player defender) {
		if (attacker.selectedSpell == null) {
			return;
		}
		print("RunSpell: " + attacker.selectedSpell.id);

		// variables 
		foreach (var op in attacker.selectedSpell.operations) {
			op.Execute(attacker, attacker.selectedSpell.variables, defender, new Model(attacker.selectedSpell.jsonNode), CheckVictory);
		}

		// don't go any further if conditions do not validate
		foreach (var cond in attacker.selectedSpell.conditions) {
			if (!cond.Validate(attacker, attacker.selectedSpell.variables, new Model(attacker.selectedSpell.jsonNode), defender)) {
				return;
			}
		}

		foreach (var routine in attacker.selectedSpell.routines) {
			routine.isTriggered = true;
			routine.Execute(attacker, attacker.selectedSpell.variables, defender, new Model(attacker.selectedSpell.jsonNode), CheckVictory);
		}
		UpdateBars();
	}

	/// <summary>
	/// Unlike RunSpell, routines run before operations, and each routine's roundLeft is reset to
	/// its full duration when the style fires.
	/// </summary>
	void RunStyle(Player attacker, Player defender, Style style) {
		print("RunStyle: " + style.id);
		foreach (var routine in style.routines) {
			routine.roundLeft = routine.duration;
			routine.isTriggered = true;
			routine.Execute(attacker, style.variables, defender, new Model(style.jsonNode), CheckVictory);
		}

		// variables
		foreach (var op in style.operations) {
			op.Execute(attacker, style.variables, defender, new Model(style.jsonNode), CheckVictory);
		}

		UpdateBars();
	}

	/// <summary>
	/// Re-runs the routines of the strike and every selected style each round without resetting
	/// roundLeft, so effects started by RunStyle keep going.
	/// </summary>
	void RunStyleRoutine(Player attacker, Player defender) {
		if (attacker.strike != null) {
			print("RunStyleRountine: " + attacker.strike.id);
			foreach (var routine in attacker.strike.routines) {
				routine.Execute(attacker, attacker.strike.variables, defender, new Model(attacker.strike.jsonNode), CheckVictory);
			}
		}

		foreach (var style in attacker.selectedStyles) {
			print("RunStyleRountine: " + style.id);
			foreach (var routine in style.routines) {
				routine.Execute(attacker, style.variables, defender, new Model(style.jsonNode), CheckVictory);
			}
		}
	}

	/// <summary>
	/// Clears both players' claimed cells as well, so strikes and styles can be completed only
	/// within one grid. Cell i takes action i of the shuffled layout.
	/// </summary>
	void SetGridCells() {
		int layoutIndex = UnityEngine.Random.Range(0, CellActionsList.Count);
		System.Random rnd = new System.Random();
		CellActions[] cellActions = CellActionsList[layoutIndex].OrderBy(x => rnd.Next()).ToArray();

		self.cellPattern = new List<int>();
		opponent.cellPattern = new List<int>();
		for (int i = 0; i < cellActions.Count(); i++) {
			switch (cellActions[i]) {
				case CellActions.Attack:
					cellHelpers[i].state = CellHelper.States.Attack;
					break;
				case CellActions.Mana:
					cellHelpers[i].state = CellHelper.States.Mana;
					break;
				case CellActions.None:
					cellHelpers[i].state = CellHelper.States.None;
					break;
				// The layouts never contain Strike, so only Attack, Mana and None reach this
				// switch.
				default:
					cellHelpers[i].state = CellHelper.States.None;
					break;
			}
		}
	}

	/// <summary>
	/// For example, self at 15 against opponent at 10 gives the player the first move and raises
	/// the opponent by its tackle, say to 20. At the next refill the opponent leads, and the
	/// player's total grows instead.
	/// </summary>
	void SetSelfSide() {
		// The side with the higher running tackle total moves next; the other side has its tackle
		// added, so a faster side gets turns more often. A tie goes to the player.
		if (self.tackleCurrent >= opponent.tackleCurrent) {
			selfSide = true;
			opponent.tackleCurrent += opponent.tackle + opponent.tackleExtra;
		}
		else {
			selfSide = false;
			self.tackleCurrent += self.tackle + self.tackleExtra;
		}
	}

	/// <summary>
	/// Writes both players' current stats to the Unity console.
	/// </summary>
	void BattleReport() {
		Debug.Log("BattleReport:\n" 
			+ "Round " + this.round.ToString() + ",Turn " + this.turn.ToString() + ",SelfSide: " + this.selfSide.ToString()
			+ "\nPlayer: Round " + self.round.ToString() 
			+ "\nPlayer: HP(" + self.health + "/" + self.healthMax + ") MP(" + self.mana + "/" + self.manaMax + ")"
			+ "\nPlayer: Attack(" + self.attack + "+" + self.attackExtra + ") Explode(" + self.explode + "+" + self.explodeExtra + ")"
			+ "\nPlayer: Defense(" + self.defense + "+" + self.defenseExtra + ") Shield(" + self.shield + "+" + self.shieldExtra + ")"
			+ "\nPlayer: Dodge(" + self.dodge + "+" + self.dodgeExtra + ") Hitrate(" + self.hitrate + "+" + self.hitrateExtra + ")"
			+ "\nPlayer: Tackle(" + self.tackle + "+" + self.tackleExtra + "+" + self.tackleCurrent + ") LastAction(" + self.lastCellAction + ")"
			+ "\nOpponent: Round " + opponent.round.ToString()
			+ "\nOpponent: HP(" + opponent.health + "/" + opponent.healthMax + ") MP(" + opponent.mana + "/" + opponent.manaMax + ")"
			+ "\nOpponent: Attack(" + opponent.attack + "+" + opponent.attackExtra + ") Explode(" + opponent.explode + "+" + opponent.explodeExtra + ")"
			+ "\nOpponent: Defense(" + opponent.defense + "+" + opponent.defenseExtra + ") Shield(" + opponent.shield + "+" + opponent.shieldExtra + ")"
			+ "\nOpponent: Dodge(" + opponent.dodge + "+" + opponent.dodgeExtra + ") Hitrate(" + opponent.hitrate + "+" + opponent.hitrateExtra + ")"
			+ "\nOpponent: Tackle(" + opponent.tackle + "+" + opponent.tackleExtra + "+" + opponent.tackleCurrent + ") LastAction(" + opponent.lastCellAction + ")"
		);
	}

	/// <summary>
	/// Requires a strike the attacker can afford. The clicked cell counts as claimed, and a line
	/// passes only if it contains that cell and all three of its cells are claimed. For example,
	/// holding 1 and 5 and clicking 9 completes {1,5,9}.
	/// </summary>
	private bool CheckStrike(CellHelper cell, Player attacker) {
		if (attacker.strike == null) {
			return false;
		}
		if (attacker.mana < attacker.strike.GetManaRequired()) {
			return false;
		}

		strikeCells.RemoveRange(0, strikeCells.Count);
		styleCells.RemoveRange(0, styleCells.Count);
		enemyStrikeCells.RemoveRange(0, enemyStrikeCells.Count);
		enemyStyleCells.RemoveRange(0, enemyStyleCells.Count);

		List<int> newPattern = new List<int>(attacker.cellPattern);
		newPattern.Add(cell.cellIndex);

		foreach(var pattern in baseStrikePatterns) {
			if (pattern.Contains(cell.cellIndex)) {
				// The highlight goes into the player or enemy list according to selfSide, not
				// according to which player was passed in.
				if (!pattern.Except(newPattern).Any()) {
					if (selfSide) {
						foreach (var idx in pattern) {
							this.strikeCells.Add(cellHelpers[idx - 1]);
						}
					} else {
						foreach (var idx in pattern) {
							this.enemyStrikeCells.Add(cellHelpers[idx - 1]);
						}
					}
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first selected style whose rotated pattern this cell completes, or null. Mana is
	/// not checked here: RunTurn compares it, the AI's GetAICell does not.
	/// </summary>
	private Style CheckStyle(CellHelper cell, Player attacker) {
		List<int> newPattern = new List<int>(attacker.cellPattern);
		newPattern.Add(cell.cellIndex);

		this.strikeCells.RemoveRange(0, strikeCells.Count);
		this.styleCells.RemoveRange(0, styleCells.Count);
		this.enemyStrikeCells.RemoveRange(0, enemyStrikeCells.Count);
		this.enemyStyleCells.RemoveRange(0, enemyStyleCells.Count);
		foreach (var style in attacker.selectedStyles) {
			if (style.pattern.Contains(cell.cellIndex)) {
				// The style's pattern is already rotated. For example, a {1,3,7} slot turned once
				// tests {3,9,1}, so holding 3 and 9 and clicking 1 matches.
				if (!style.pattern.Except(newPattern).Any()) {
					if (selfSide) {
						foreach (var idx in style.pattern) {
							this.styleCells.Add(cellHelpers[idx - 1]);
						}
					} else {
						foreach (var idx in style.pattern) {
							this.enemyStyleCells.Add(cellHelpers[idx - 1]);
						}
					}
					return style;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Helps the player only once they hold two or more cells. For each affordable style, it looks
	/// for an unclaimed cell that would complete it, marks the style's cells, pulses its slot and
	/// stops at the first hit.
	/// </summary>
	void SetMarker() {
		if (this.cellHelpers.Count(c => c.state == CellHelper.States.Self) >= 2) {
			//各パターンを整理
			var spaceCells = this.cellHelpers.Where(c => c.state != CellHelper.States.Self && c.state != CellHelper.States.Opponent).ToList();
			foreach (var style in self.selectedStyles) {
				if (self.mana >= style.GetManaRequired()) {
					foreach (var spaceCell in spaceCells) {
						if (style.pattern.Contains(spaceCell.cellIndex)) {
							List<int> newPattern = new List<int>(self.cellPattern);
							newPattern.Add(spaceCell.cellIndex);
							if (!style.pattern.Except(newPattern).Any()) {
								foreach (var idx in style.pattern) {
									this.cellHelpers[idx - 1].isMarked = true;
								}

								selfStyleSlots[self.selectedStyles.IndexOf(style)].GetComponent<TweenScale>().PlayForward();

								battleSoundController.PlayTigger3();
								return;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes both SetMarker and StartSkillEffect: it clears the marks, stops and zeroes the marker
	/// spin, and returns the style slots to normal scale.
	/// </summary>
	private void ResetMarkers() {
		for (int i = 0; i < cellHelpers.Length; i++) {
			this.cellHelpers[i].isMarked = false;
			cellHelpers[i].marker.GetComponent<TweenRotation>().ResetToBeginning();
			cellHelpers[i].marker.GetComponent<TweenRotation>().enabled = false;
			cellHelpers[i].marker.transform.rotation = new Quaternion(0f,0f,0f,0f);
		}

		for (int i = 0; i < selfStyleSlots.Length; i++) {
			selfStyleSlots[i].GetComponent<TweenScale>().ResetToBeginning();
			selfStyleSlots[i].GetComponent<TweenScale>().enabled = false;
			selfStyleSlots[i].transform.localScale = Vector3.one;
		}
	}
	#endregion

	#region Utility
	//utility
	void PrintPattern(System.Collections.BitArray pattern, string patternName) {
		// Logs each bit as True or False, separated by spaces.
		string patternString = string.Empty;
		for (int i = 0; i < pattern.Length; i++) {
			patternString += pattern[i].ToString() + " ";
		}
		Debug.Log(patternName + ": " + patternString);
	}

	/// <summary>
	/// Joins the cell numbers with no separator, so {1,3,7} gives "137". That string is used as the
	/// slot's sprite name.
	/// </summary>
	string GetPatternString(List<int> pattern) {
		string ret = string.Empty;
		foreach(var cell in pattern) {
			ret += cell.ToString();
		}
		return ret;
	}

	/// <summary>
	/// Multiplying by 3 modulo 10 turns the grid a quarter clockwise: 1→3, 3→9, 9→7, 7→1, 2→6, 6→8,
	/// 8→4, 4→2, and 5 stays put. Orientation 2 uses 9 (1→9) and orientation 3 uses 27 (1→7),
	/// matching the sprite's -90 degree steps.
	/// </summary>
	void SetPatternRotation(List<int> pattern, int orientation) {
		for (int i = 0; i < pattern.Count; i++) {
			pattern[i] = pattern[i] * (int)Math.Pow(3, orientation) % 10;
		}
	}
	#endregion

	#region Effect
	enum EffectTypes {
		Attack,
		Mana,
		Strike,
		Style
	}

	IEnumerator StartSkillEffect(string id) {
		if (selfSide) {
			//両方引く
			foreach (var cell in styleCells) {
				cell.isMarked = true;
				cell.marker.GetComponent<TweenRotation>().enabled = true;
				cell.marker.GetComponent<TweenRotation>().PlayForward();
			}
			foreach (var cell in strikeCells) {
				cell.isMarked = true;
				cell.marker.GetComponent<TweenRotation>().enabled = true;
				cell.marker.GetComponent<TweenRotation>().PlayForward();
			}
		} else {
			foreach (var cell in enemyStyleCells) {
				cell.isMarked = true;
				cell.marker.GetComponent<TweenRotation>().enabled = true;
				cell.marker.GetComponent<TweenRotation>().PlayForward();
			}
			foreach (var cell in enemyStrikeCells) {
				cell.isMarked = true;
				cell.marker.GetComponent<TweenRotation>().enabled = true;
				cell.marker.GetComponent<TweenRotation>().PlayForward();
			}
		}

		battleSoundController.PlayTigger1();

		yield return StartCoroutine(this.battleSkillEffectHelper.Play(id, selfSide));
		ResetMarkers();

		strikeCells.RemoveRange(0, strikeCells.Count);
		styleCells.RemoveRange(0, styleCells.Count);
		enemyStrikeCells.RemoveRange(0, enemyStrikeCells.Count);
		enemyStyleCells.RemoveRange(0, enemyStyleCells.Count);
	}

	/// <summary>
	/// When selfSide is true the player is hitting, so the opponent's hit effect plays. Bars are
	/// updated while the number is shown.
	/// </summary>
	IEnumerator StartAttackEffect(string str) {
		if (selfSide) {
			battleAttackEffectHelper.PlayComHitForward(str,false);
			UpdateBars();
			yield return new WaitForSeconds(1f);
			battleAttackEffectHelper.PlayComHitReverse();
		} 
		else {
			battleAttackEffectHelper.PlayPlayerHitForward(str);
			UpdateBars();
			yield return new WaitForSeconds(1f);
			battleAttackEffectHelper.PlayPlayerHitReverse();
		}
	}

	/// <summary>
	/// Works like StartAttackEffect, with the explosion animation and a longer hold.
	/// </summary>
	IEnumerator StartExplodeAttackEffect(string str) {
		if (selfSide) {
			battleAttackEffectHelper.PlayComExplodeHitForward(str,1f);
			UpdateBars();
			yield return new WaitForSeconds(1.5f);
			battleAttackEffectHelper.PlayComExplodeHitReverse();
		} 
		else {
			battleAttackEffectHelper.PlayPlayerExplodeHitForward(str,1f);
			UpdateBars();
			yield return new WaitForSeconds(1.5f);
			battleAttackEffectHelper.PlayPlayerExplodeHitReverse();
		}
	}

	/// <summary>
	/// The player's mana effect holds for 1.5 seconds and the opponent's for 1. Only the opponent's
	/// bars actually change in UpdateBars.
	/// </summary>
	IEnumerator StartManaEffect(string str) {
		if (selfSide) {
			battleAttackEffectHelper.PlayPlayerManaForward(str);
			UpdateBars();
			yield return new WaitForSeconds(1.5f);
			battleAttackEffectHelper.PlayPlayerManaReverse();
		} 
		else {
			battleAttackEffectHelper.PlayComManaForward (str);
			UpdateBars();
			yield return new WaitForSeconds(1f);
			battleAttackEffectHelper.PlayComManaReverse();
		}
	}

	/// <summary>
	/// No bar update, since a dodge changes nothing.
	/// </summary>
	IEnumerator StartMissEffect() {
		if (selfSide) {
			battleAttackEffectHelper.PlayComMissForward();
			yield return new WaitForSeconds(1.5f);
			battleAttackEffectHelper.PlayComMissReverse();
		} 
		else {
			battleAttackEffectHelper.PlayPlayerMissForward();
			yield return new WaitForSeconds(1.5f);
			battleAttackEffectHelper.PlayPlayerMissReverse();
		}
	}

	/// <summary>
	/// Fades the mask in, then activates it. Clearing pressedCell only here keeps clicks locked
	/// until the fade has finished.
	/// </summary>
	IEnumerator StartGridMask() {
		gridMask.GetComponent<TweenAlpha>().PlayForward();
		yield return new WaitForSeconds(gridMask.GetComponent<TweenAlpha>().duration);
		gridMask.SetActive(true);
		if (pressedCell) {
			pressedCell = false;
		}
	}

	/// <summary>
	/// Fades the mask out, then deactivates it so the cells take clicks again.
	/// </summary>
	IEnumerator StopGridMask() {
		gridMask.GetComponent<TweenAlpha>().PlayReverse();
		yield return new WaitForSeconds(gridMask.GetComponent<TweenAlpha>().duration);
		gridMask.SetActive(false);
	}

	#endregion

	#region Callbacks
	public void OpenOpponentStatusPopup() {
		gameController.OpenBattleStatus(this.opponent);
	}

	/// <summary>
	/// Skips a null callback, so a battle with no victory or defeat handler ends quietly.
	/// </summary>
	private void ExecuteCallback(Action callback) {
		if (callback != null) {
			callback();
			callback = null;
		}
	}

	#endregion
}
