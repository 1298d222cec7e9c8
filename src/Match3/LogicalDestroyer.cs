/*
 * Turns a booster tap, a swap of two pieces, a list of matches or a set of vanish points into
 * three results: the pieces to destroy, the pieces to spawn and the treasures uncovered. Each
 * public entry point clears the three shared working lists and seeds destruction through
 * GetPieceToDestroy and StartDestroyMethod. StartDestroyMethod fans out by destroy-method bit into
 * line, column, area and rainbow sweeps, which feed cells back through SetPieceToDestroy and
 * StartDestroyMethod, so special pieces chain. Each entry point then calls UpdateLogicalBoard to
 * write the results to the board and appends the relevant working lists to the caller's lists.
 * Board cells have three layers: 0 covers a piece, 1 holds the piece and 2 lies below it. Delays
 * grow with Manhattan distance from the triggering piece.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valroren.Analytics;
using UnityEngine;

namespace Match3 {

	/// <summary>
	/// Every public method clears and refills the same working lists, so one call must finish and
	/// its results be copied out before the next call starts.
	/// </summary>
	public class LogicalDestroyer {

		/// <summary>
		/// All three config references are read from the board in the constructor and never change
		/// afterwards.
		/// </summary>
		private readonly PieceConfig            _pieceConfig;
		private readonly LogicalBoard           _logicalBoard;
		private readonly MatchPatternsConfig    _patternsConfig;
		
		/// <summary>
		/// Spawns queued by special patterns and by replaceOnDestroy. UpdateLogicalBoard writes
		/// them after the removals, and isCenterCollapse scans this list to find spawn cells.
		/// </summary>
		private List<Piece>         _piecesToInstantiate;
		/// <summary>
		/// Cells queued for removal, in the order they are found. Most adds are guarded by Contains
		/// so a cell is not queued twice.
		/// </summary>
		private List<DestroyedPiece>_piecesToDestroy;
		/// <summary>
		/// Ids of treasures whose last hidden cell was cleared during the current call.
		/// </summary>
		private List<int>           _discoveredTreasures;

		Match3Statistics statistics;

		/// <summary>
		/// Raised once for each match whose pattern produces a special piece, after that piece has
		/// been queued.
		/// </summary>
		public System.Action        OnSpecialPieceCreated;

		/// <summary>
		/// The four orthogonal neighbour offsets used by CheckAndDestroyAdjacencies. Wrapping them
		/// read-only keeps the shared static array from being changed.
		/// </summary>
		static readonly IList<GridPosition> adjacentDirections = new ReadOnlyCollection<GridPosition>(
			new[]
			{
				new GridPosition { x = 0, y =  1 },
				new GridPosition { x = 0, y = -1 },
				new GridPosition { x = 1, y =  0 },
				new GridPosition { x =-1, y =  0 }
			});

		/// <summary>
		/// The board must already carry its piece and pattern configs. The list capacities are only
		/// starting sizes.
		/// </summary>
		public LogicalDestroyer(LogicalBoard logicalBoard) {
			statistics = Match3Statistics.Instance;
			_logicalBoard = logicalBoard;
			_pieceConfig  = logicalBoard.piecesConfig;
			_patternsConfig = logicalBoard.patternsConfig;

			_piecesToDestroy = new List<DestroyedPiece>(16);
			_piecesToInstantiate = new List<Piece>(8);
			_discoveredTreasures = new List<int>(16);
		}

		/// <summary>
		/// If the tapped cell is covered, only the cover is destroyed. Otherwise a destructible
		/// piece under the RAINBOW booster starts a rainbow sweep using its own method and colour.
		/// An empty or indestructible cell damages its lower layer instead. POPSICLE_LINE then adds
		/// a full row and column through the cell, and any other booster runs the cell's own
		/// method.
		/// </summary>
		public void DestroyPositionWithBooster(GridPosition position, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures, BoosterInfo.InGameBoosters booster) {

			// Base delay for the tapped cell and for the layers it reaches. The rainbow booster
			// leaves the tapped piece at delay 0, so its bolts start from zero.
			int PIECE_DESTROY_DELAY = 25;

			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();

			DestroyedPiece currentPiece = GetPieceToDestroy(position.x, position.y, 1);
			if (booster != BoosterInfo.InGameBoosters.RAINBOW) {
				currentPiece.delay = PIECE_DESTROY_DELAY;
			}
			
			if (HasPieceAbove(position.x, position.y)) {
				DestroyLayerAbove(position.x, position.y, PIECE_DESTROY_DELAY);
			} else {
				// The id is checked against -1 before it is used to index knownPieces.
				if (currentPiece.piece.id != -1 && _logicalBoard.piecesConfig.knownPieces[currentPiece.piece.id].destructible) {
					if (booster == BoosterInfo.InGameBoosters.RAINBOW) {
						DestroyRainbow(currentPiece, currentPiece.destroyMethod, currentPiece.matchableId);
					} else if(currentPiece.piece.id == _logicalBoard.piecesConfig.RainbowId) {
						// DestroyRainbow falls back to a random colour when it is given a rainbow
						// matchableId. Setting a random basic id here gives the later sweep that
						// colour as its target.
						currentPiece.matchableId = _logicalBoard.piecesConfig.GetRandomBasicPieceId();
					}
				}
				else {
					if (HasPieceBelow(position.x, position.y)) {
						DestroyLayerBelow(position.x, position.y, PIECE_DESTROY_DELAY);
					}
				}
			}

			// The cell is read again and forced to Line|Collumn plus its own method. DestroyColumn
			// and DestroyLine run whatever the piece is, so the cross always sweeps even when the
			// tapped piece cannot be destroyed.
			if (booster == BoosterInfo.InGameBoosters.POPSICLE_LINE) {
				DestroyedPiece piece = GetPieceToDestroy(position.x, position.y, 1);
				piece.destroyMethod = DestroyMethod.Line | DestroyMethod.Collumn | currentPiece.destroyMethod;
				piece.delay = PIECE_DESTROY_DELAY;
				if (currentPiece.piece.id != -1 && _logicalBoard.piecesConfig.knownPieces[piece.piece.id].destructible) {
					StartDestroyMethod(piece);
				} 
				DestroyColumn(piece);
				DestroyLine(piece);
			} else {
				// An empty cell is skipped so StartDestroyMethod does not log an error for it.
				if (currentPiece.piece.id != -1) { 
					StartDestroyMethod(currentPiece);
				}
			}
			
			// The board is updated before the results are copied out, so callers see the lists and
			// the board agree.
			UpdateLogicalBoard();
			
			destroyedPieces.AddRange(_piecesToDestroy);
			instantiatePieces.AddRange(_piecesToInstantiate);
			discoveredTreasures.AddRange(_discoveredTreasures);
		}
		
		/// <summary>
		/// Destroys one cell on the given layer and lets its destroy method chain. Replacements
		/// still reach the board through UpdateLogicalBoard, but only destroyed pieces and
		/// treasures are returned.
		/// </summary>
		public void Destroy(GridPosition position, ref List<DestroyedPiece> destroyedPieces, ref List<int> discoveredTreasures, int layer = 1) {
			
			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();
			
			DestroyedPiece currentPiece = GetPieceToDestroy(position.x, position.y, layer);
			StartDestroyMethod(currentPiece);
			UpdateLogicalBoard();
			
			destroyedPieces.AddRange(_piecesToDestroy);
			discoveredTreasures.AddRange(_discoveredTreasures);
		}

		/// <summary>
		/// Each piece's cell is read again from the board at the given layer. The id is taken from
		/// the board, not from the Piece passed in.
		/// </summary>
		public void DestroyPieces(List<Piece> pieces, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures, int layer = 1) {
			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();
			
			foreach (var piece in pieces) {
				DestroyedPiece currentPiece = GetPieceToDestroy(piece.x, piece.y, layer);
				StartDestroyMethod(currentPiece);
			}
			UpdateLogicalBoard();

			destroyedPieces.AddRange(_piecesToDestroy);
			instantiatePieces.AddRange(_piecesToInstantiate);
			discoveredTreasures.AddRange(_discoveredTreasures);
		}

		/// <summary>
		/// Resolves a swap of two pieces as a combo chosen by OR-ing both destroy methods. For
		/// example, Line with Collumn gives Line|Collumn and takes the cross branch, two rainbows
		/// give Rainbow, and a rainbow with a plain piece gives Default|Rainbow.
		/// </summary>
		public void Destroy(Piece piece1, Piece piece2, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures) {
			const int PIECE_DESTROY_DELAY = 25;
			
			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();

			// Both swapped pieces must have valid ids, because knownPieces is indexed without a -1
			// check.
			PieceConfigEntry pce1 = _pieceConfig.knownPieces[piece1.id];
			PieceConfigEntry pce2 = _pieceConfig.knownPieces[piece2.id];

			DestroyedPiece currentPiece;

			switch (pce1.destroyMethod | pce2.destroyMethod)  {

				// piece1 is removed plainly and piece2 becomes a cross. Both layer-1 cells are
				// cleared on the board first, so the sweeps read them as empty and only reach
				// their cover or lower layer.
				case DestroyMethod.Line:
				case DestroyMethod.Collumn:
				case DestroyMethod.Line|DestroyMethod.Collumn:
					currentPiece = GetPieceToDestroy(piece1.x, piece1.y, 1);
					currentPiece.destroyMethod = DestroyMethod.Default;
					_logicalBoard.SetPiece(piece1.x, piece1.y, 1, -1);
					_piecesToDestroy.Add(currentPiece);
					
					currentPiece = GetPieceToDestroy(piece2.x, piece2.y, 1);
					currentPiece.destroyMethod = DestroyMethod.Line | DestroyMethod.Collumn;
					_logicalBoard.SetPiece(piece2.x, piece2.y, 1, -1);
					_piecesToDestroy.Add(currentPiece);
					
					DestroyColumn(currentPiece);
					DestroyLine(currentPiece);
					break;

				// Two rainbows: piece2 collapses into piece1's cell, then the Rainbow combo sweep
				// hits every matchable or swappable piece whatever its colour.
				case DestroyMethod.Rainbow:
					statistics.AddToRainbowCounter(2);
					currentPiece = GetPieceToDestroy(piece1.x, piece1.y, 1);
					DestroyedPiece other = GetPieceToDestroy(piece2.x, piece2.y, 1);
					
					other.triggerPiece = null;
					other.collapseX = currentPiece.piece.x;
					other.collapseY = currentPiece.piece.y;
					DefaultDestroy(other, false);
					
					DestroyRainbow(currentPiece, DestroyMethod.Rainbow, -1);
					break;
					
				// A rainbow and a plain piece: the rainbow clears every piece of the other piece's
				// colour. Each matchable swapped piece then damages its neighbours at delay 0.
				case DestroyMethod.Default | DestroyMethod.Rainbow:
					statistics.AddToRainbowCounter(1);
					if (pce1.destroyMethod == DestroyMethod.Rainbow) {
						currentPiece = GetPieceToDestroy(piece1.x, piece1.y, 1);
						DestroyRainbow(currentPiece, DestroyMethod.Default, pce2.matchableId);
					} else {
						currentPiece = GetPieceToDestroy(piece2.x, piece2.y, 1);
						DestroyRainbow(currentPiece, DestroyMethod.Default, pce1.matchableId);
					}
					if (pce1.matchable) {
						CheckAndDestroyAdjacencies(piece1.x, piece1.y, 0);
					}
					if (pce2.matchable) {
						CheckAndDestroyAdjacencies(piece2.x, piece2.y, 0);
					}
					break;
					
				// A rainbow and a special: every uncovered plain piece of the special's colour
				// becomes that special type, then fires.
				case DestroyMethod.Area | DestroyMethod.Rainbow:
				case DestroyMethod.Line | DestroyMethod.Rainbow:
				case DestroyMethod.Collumn | DestroyMethod.Rainbow:
					statistics.AddToRainbowCounter(1);
					if (pce1.destroyMethod == DestroyMethod.Rainbow) {
						currentPiece = GetPieceToDestroy(piece1.x, piece1.y, 1);
						DestroyRainbow(currentPiece, pce2.destroyMethod, pce2.matchableId);
					} else {
						currentPiece = GetPieceToDestroy(piece2.x, piece2.y, 1);
						DestroyRainbow(currentPiece, pce1.destroyMethod, pce1.matchableId);
					}
					break;

				// Two area pieces make one blast centred on piece2, with piece1 as its Combo
				// trigger. DestroyArea adds 1 to the radius, so radius 2 reaches Manhattan
				// distance 3, up to 25 cells.
				case DestroyMethod.Area:
					const int radius = 2;
					//DESTROY BOTH PIECES, ONE FOR EACH SWAPPED PIECE
					currentPiece = GetPieceToDestroy(piece2.x, piece2.y, 1);
					currentPiece.triggerPiece = GetPieceToDestroy(piece1.x, piece1.y, 1);
					currentPiece.triggerType = DestroyTriggerType.Combo;
					
					DestroyArea(currentPiece, radius);
					break;

				// An area piece with a line or column piece: piece2 becomes the combo centre, and
				// three adjacent columns and three adjacent rows are swept, giving a cross three
				// cells wide.
				case DestroyMethod.Area | DestroyMethod.Line:
				case DestroyMethod.Area | DestroyMethod.Collumn:
					DestroyedPiece comboPiece = GetPieceToDestroy(piece2.x, piece2.y, 1);
					comboPiece.destroyMethod = DestroyMethod.Area | DestroyMethod.Line;
					// The centre is queued directly, so UpdateLogicalBoard clears its cell even if
					// a sweep skips it.
					_piecesToDestroy.Add(comboPiece);

					//CREATE TWO CONECTED CROSSES USING CURRENT PIECE
					//HORIZONTAL
					for (var x = piece2.x-1; x <= piece2.x+1; x++) {
						// Neighbour lanes off the board are skipped, so at an edge the cross is
						// narrower.
						if (isOutOfBounds(x, piece2.y)) {
							continue;
						}
						
						//Cascade down
						currentPiece = GetPieceToDestroy(x, piece2.y, 1, 0, comboPiece);
						currentPiece.destroyMethod = DestroyMethod.Default;
						DestroyColumn(currentPiece);
						
						//DESTROY BELOW
						DestroyLayerBelow(x, piece2.y, 0);
					}
					
					//VERTICAL
					for (var y = piece2.y-1; y <= piece2.y+1; y++) {
						if (isOutOfBounds(piece2.x, y)) {
							continue;
						}
						
						//Cascade down
						currentPiece = GetPieceToDestroy(piece2.x, y, 1, PIECE_DESTROY_DELAY, comboPiece);
						currentPiece.destroyMethod = DestroyMethod.Default;
						DestroyLine(currentPiece);
						
						//DESTROY BELOW
						DestroyLayerBelow(piece2.x, y, PIECE_DESTROY_DELAY);
					}
					break;

				case DestroyMethod.Default | DestroyMethod.Area | DestroyMethod.Rainbow:
					break;
				case DestroyMethod.Default | DestroyMethod.Line | DestroyMethod.Rainbow:
					break;
				case DestroyMethod.Area | DestroyMethod.Line | DestroyMethod.Rainbow:
					break;
				case DestroyMethod.Default | DestroyMethod.Area | DestroyMethod.Line | DestroyMethod.Rainbow:
					break;
				
			}
			
			// The shared tail for every combo branch, including branches that queue nothing.
			UpdateLogicalBoard();
			
			destroyedPieces.AddRange(_piecesToDestroy);
			instantiatePieces.AddRange(_piecesToInstantiate);
			discoveredTreasures.AddRange(_discoveredTreasures);
		}

		/// <summary>
		/// For each match, a pattern with a special destroy type first spawns a special piece at
		/// spawnPosition and collapses the matched cells towards it. Every matched cell then runs
		/// its own destroy method and, when nothing covers it, damages its neighbours.
		/// </summary>
		public void Destroy(ref List<Match> matches, ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, ref List<int> discoveredTreasures) {

			const int specialPieceLayer = 1;

			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();

			DestroyedPiece currentPiece;
			
            for (int i = 0; i < matches.Count; i++) {
                Match match = matches[i];
				MatchPattern pattern = _patternsConfig.knownPatterns[matches[i].patternId];

				// Special patterns route the matched pieces through DefaultDestroy with collapse
				// coordinates pointing at the spawn cell.
				if (pattern.destroyType != DestroyMethod.Default) {
					
					// spawn special piece and make it passive
					var specialPieceId = _pieceConfig.GetSpecialPieceId(match.matchableId,pattern.destroyType);
					// Queuing the special piece marks its cell for isCenterCollapse, so a covered
					// piece at the spawn cell is removed instead of kept.
					var specialPiece = new Piece(match.spawnPosition.x, match.spawnPosition.y, specialPieceId);
					_piecesToInstantiate.Add(specialPiece);

					for (int j = 0; j < match.positions.Count; j++) {
						GridPosition position = match.positions[j];
						currentPiece = GetPieceToDestroy(position.x, position.y, specialPieceLayer);
						currentPiece.collapseX = match.spawnPosition.x;
						currentPiece.collapseY = match.spawnPosition.y;
						DefaultDestroy(currentPiece, false);
					}

					if (OnSpecialPieceCreated != null) OnSpecialPieceCreated.Invoke();
				}
				
                for (int j = 0; j < match.positions.Count; j++) {
	                GridPosition position = match.positions[j];
	                currentPiece = GetPieceToDestroy(position.x, position.y, specialPieceLayer);
	                StartDestroyMethod(currentPiece);

					// destroy adjacencies only if nothing covers this position
					if (_logicalBoard.GetPieceIdAtPosition(position.x, position.y, 0) == -1) {
						// Neighbours are hit with the later of the normal delay and the rainbow
						// delay, so they wait for any rainbow bolt that reached this cell.
						CheckAndDestroyAdjacencies(position.x, position.y, Mathf.Max(currentPiece.delay, currentPiece.rainbowDelay));
					}					
                }
            }

			UpdateLogicalBoard();
			destroyedPieces.AddRange(_piecesToDestroy);
			instantiatePieces.AddRange(_piecesToInstantiate);
			discoveredTreasures.AddRange(_discoveredTreasures);
		}

		/// <summary>
		/// Removes each piece at the vanish points whose config sets vanish. It is removed on its
		/// configured layer without running its destroy method or queuing a replacement.
		/// </summary>
		public void DestroyVanishablePieces(ref List<DestroyedPiece> destroyedPieces, ref List<GridPosition> vanishPoints) {

			_piecesToDestroy.Clear();
			_piecesToInstantiate.Clear();
			_discoveredTreasures.Clear();

			foreach (var point in vanishPoints) {
				int pieceId = _logicalBoard.GetPieceIdAtPosition(point.x, point.y);

				// Empty points are skipped before knownPieces is indexed.
				if (pieceId == -1) continue;   // go next point

				PieceConfigEntry p = _pieceConfig.knownPieces[pieceId];

				if (p.vanish) {
					DestroyedPiece currentPiece = GetPieceToDestroy(point.x, point.y, p.layer);
					_piecesToDestroy.Add(currentPiece);
				}
			}
			
			UpdateLogicalBoard();
			destroyedPieces.AddRange(_piecesToDestroy);
		}

		/// <summary>
		/// Runs every destroy-method bit the piece carries, in the order Default, Line, Collumn,
		/// Area, Rainbow. A covered piece is reduced to Default, so a special under a cover does
		/// not fire and only the cover goes.
		/// </summary>
		private void StartDestroyMethod (DestroyedPiece currentPiece) {

			// Execution continues after the log. With id -1, CanDestroy is false, so the empty
			// piece itself is never queued.
			if (currentPiece.piece.id == -1) {
				FendaDex.FenleLix.LogError("LogicalDestroyer: tried to destroy an empty piece");
			}

			if (HasPieceAbove(currentPiece.piece.x, currentPiece.piece.y)) {
				currentPiece.destroyMethod = DestroyMethod.Default;
			}

			if (currentPiece.CheckDestroyMethodBits(DestroyMethod.Default)) {
				DefaultDestroy(currentPiece);
			}
			if (currentPiece.CheckDestroyMethodBits(DestroyMethod.Line)) {
				statistics.AddToLineCounter();
				DestroyLine(currentPiece);
			}
			if (currentPiece.CheckDestroyMethodBits(DestroyMethod.Collumn)) {
				statistics.AddToCollumnCounter();
				DestroyColumn(currentPiece);
			}
			if (currentPiece.CheckDestroyMethodBits(DestroyMethod.Area)) {
				statistics.AddToAreaCounter();
				DestroyArea(currentPiece);
			}
			if (currentPiece.CheckDestroyMethodBits(DestroyMethod.Rainbow)) {
				DestroyRainbow(currentPiece, DestroyMethod.Default, -1);
			}
		}

		/// <summary>
		/// True when a spawn is queued at p's cell, such as a special piece's spawn cell or a
		/// replacement. This is a linear scan of the spawn list.
		/// </summary>
		private bool isCenterCollapse(Piece p) {
			for (var i = 0; i < _piecesToInstantiate.Count; i++) {
				if (_piecesToInstantiate[i].x == p.x && _piecesToInstantiate[i].y == p.y) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// For a covered cell, the cover is destroyed and the piece is written back to layer 1,
		/// unless a spawn is queued there; then the piece is destroyed as well. For an uncovered
		/// cell, the lower layer is damaged first, then the piece is queued along with any
		/// replacement.
		/// </summary>
		private void DefaultDestroy(DestroyedPiece currentPiece, bool ignoreLayerBelow = false) {

			//If already to destroy, stop
			if (_piecesToDestroy.Contains(currentPiece)) {
				return;
			}
			
			// A positive rainbow delay replaces the normal delay, so pieces hit by a bolt wait for
			// the rainbow's timing.
			int delay = currentPiece.rainbowDelay <= 0 ? currentPiece.delay : currentPiece.rainbowDelay;

			if (HasPieceAbove(currentPiece.piece.x, currentPiece.piece.y)) {

				if (isCenterCollapse(currentPiece.piece)) {
					if (CanDestroy(currentPiece.piece.id)) {
						_piecesToDestroy.Add(currentPiece);
					}
				} else {
					// The covered piece stays on layer 1 under the id this DestroyedPiece carries,
					// while only the cover is removed.
					_logicalBoard.SetPiece(currentPiece.piece.x, currentPiece.piece.y, 1, currentPiece.piece.id);
				}
				DestroyLayerAbove(currentPiece.piece.x, currentPiece.piece.y, delay);
				return;
			}
			
			DestroyLayerBelow(currentPiece.piece.x, currentPiece.piece.y, delay);
			
			if (CanDestroy(currentPiece.piece.id)) {
				// DestroyLayerBelow can recurse through treasure siblings, so the list is checked
				// again before adding.
				if (!_piecesToDestroy.Contains(currentPiece)) {
					_piecesToDestroy.Add(currentPiece);
				}
				SetPieceToReplace(currentPiece);
			}
		}

		/// <summary>
		/// The cover on layer 0 is always queued as Default, so its own destroy method never runs.
		/// </summary>
		private void DestroyLayerAbove(int x, int y, int delay) {

			DestroyedPiece layerAbovePiece = GetPieceToDestroy(x, y, 0, delay);
			layerAbovePiece.destroyMethod = DestroyMethod.Default;
			if (!_piecesToDestroy.Contains(layerAbovePiece)) {
				_piecesToDestroy.Add(layerAbovePiece);
			}

		}

		/// <summary>
		/// Damage to layer 2 is blocked when the layer-1 piece is indestructible or not swappable,
		/// unless that piece is a rainbow or forceDestroy is set. A layer-2 piece that has no
		/// replacement also clears the treasure under its cell.
		/// </summary>
		private void DestroyLayerBelow(int x, int y, int delay, bool forceDestroy = false) {

			// if piece above you ignore destroy below
			int pieceIdAbove = _logicalBoard.GetPieceIdAtPosition(x, y, 1);
			if (!forceDestroy && pieceIdAbove != -1) {
				var piece = _logicalBoard.piecesConfig.knownPieces[pieceIdAbove];
				if (!piece.destructible || !piece.swappable) {
					if (piece.destroyMethod != DestroyMethod.Rainbow) 
						return;
				}
			}

			if (HasPieceBelow(x, y)) {
				int pieceId = _logicalBoard.GetPieceIdAtPosition(x, y, 2);
				
				//Get the pieces to destroy with the specific layer
				DestroyedPiece layerBelowPiece = GetPieceToDestroy(x, y, 2, delay);
				layerBelowPiece.layer = 2;
				layerBelowPiece.piece.id = pieceId;
				if (!_piecesToDestroy.Contains(layerBelowPiece)) {
					_piecesToDestroy.Add(layerBelowPiece);
				}

				//Set pieces to replace, if needed
				int replacedPieceId = SetPieceToReplace(layerBelowPiece);
				// For example, a layer-2 piece with replaceOnDestroy 7 spawns piece 7 and leaves
				// the treasure hidden. With -1, the treasure cell is uncovered.
				if (replacedPieceId == -1) { DestroyTreasurePosition(x,y,layerBelowPiece); }
			}
		}

		/// <summary>
		/// Removes this cell from its treasure. Only when the board reports the treasure fully
		/// discovered does it destroy the layer-1 pieces on all of the treasure's cells, one tick
		/// later and as Seahorse triggers, then record the id and remove the treasure.
		/// </summary>
		private void DestroyTreasurePosition(int x, int y, DestroyedPiece destroyedPiece) {

			int treasureId = _logicalBoard.RemoveTreasurePosition(x, y);
			if (treasureId == -1 || !_logicalBoard.CheckTreasureDiscovery(treasureId)) { return; }

			var positions = _logicalBoard.GetTreasurePositions(treasureId);

			for (int i = 0; i < positions.Count; i++) {
				GridPosition position = positions[i];

				DestroyedPiece sibling = GetPieceToDestroy(position.x, position.y, 1, destroyedPiece.delay+1);
				if (sibling.piece.id == -1) {
					continue;
				}

				sibling.triggerType = DestroyTriggerType.Seahorse;
				//Check if not in the list and is not the same position 
				if (!_piecesToDestroy.Contains(sibling) && !(position.x == x && position.y == y)) {
					StartDestroyMethod(sibling);
				}
			}

			_discoveredTreasures.Add(treasureId);
			_logicalBoard.RemoveTreasure(treasureId);
		}
		
		/// <summary>
		/// Destroys the trigger, then every column across rows y-radius to y+radius, passing each
		/// cell through SetPieceToDestroy so specials chain. With radius 0 this is one row. Each
		/// cell's delay is the trigger delay plus its distance, unless the trigger is a rainbow.
		/// </summary>
		private void DestroyLine(DestroyedPiece triggerPiece, int radius = 0) {
			DefaultDestroy(triggerPiece, true);
			
			for (var x = 0; x < LogicalBoard.cols; x++) {
				for (var y = triggerPiece.piece.y - radius; y <= triggerPiece.piece.y + radius; y++) {
					if (isOutOfBounds(x, y)) {
						continue;
					}

					DestroyedPiece currentPiece = GetPieceToDestroy(x, y, triggerPiece.layer, triggerPiece.delay, triggerPiece);
					SetPieceToDestroy(currentPiece, triggerPiece);
				}
			}
		}
		
		/// <summary>
		/// The same as DestroyLine, but it sweeps every row across columns x-radius to x+radius.
		/// </summary>
		private void DestroyColumn(DestroyedPiece triggerPiece, int radius = 0) {
			DefaultDestroy(triggerPiece, true);
			
			for (var y = 0; y < LogicalBoard.rows; y++) {
				for (var x = triggerPiece.piece.x - radius; x <= triggerPiece.piece.x + radius; x++) {
					if (isOutOfBounds(x, y)) {
						continue;
					}

					DestroyedPiece currentPiece = GetPieceToDestroy(x, y, triggerPiece.layer, triggerPiece.delay, triggerPiece);
					SetPieceToDestroy(currentPiece, triggerPiece);
				}
			}
		}
		
		/// <summary>
		/// Destroys a diamond of Manhattan radius radius+1 around the trigger. With the default
		/// radius 1, the reach is 2 and covers 13 cells (1+4+8), fewer at the edges.
		/// </summary>
		private void DestroyArea(DestroyedPiece triggerPiece, int radius = 1) {
			int finalRadius = radius + 1;
			DefaultDestroy(triggerPiece, true);
			
			for (var x = triggerPiece.piece.x - finalRadius; x <= triggerPiece.piece.x + finalRadius; x++) {
				for (var y = triggerPiece.piece.y - finalRadius; y <= triggerPiece.piece.y + finalRadius; y++) {
					if (isOutOfBounds(x, y)) {
						continue;
					}

					var distance = GetPieceDistance(triggerPiece.piece.x, triggerPiece.piece.y, x, y);
					if (distance > finalRadius) {
						continue;
					}
					
					DestroyedPiece currentPiece = GetPieceToDestroy(x, y, triggerPiece.layer, triggerPiece.delay, triggerPiece);
					
					SetPieceToDestroy(currentPiece, triggerPiece);
				}
			}
		}

		/// <summary>
		/// Forces the trigger's id to RainbowId and picks a target colour: the given one, else the
		/// trigger's own, else a random one when the trigger's colour is the rainbow. With a Line,
		/// Collumn or Area combo, it first turns uncovered plain targets into that special. Targets
		/// are buffered with rising bolt delays, the rainbow is queued after them, then each target
		/// is destroyed with the rainbow's delay and its neighbours are hit.
		/// </summary>
		private void DestroyRainbow(DestroyedPiece triggerPiece, DestroyMethod combo = DestroyMethod.Default, int otherMatchableId = -1) {

			triggerPiece.piece.id = _pieceConfig.RainbowId;
			
			var damageDelay = 0;
			// Holds the targets until the rainbow's final delay is known, because that delay is
			// passed back to them.
			var tmpBuffer = new List<DestroyedPiece>();

			if (otherMatchableId == -1) {
				if (triggerPiece.matchableId == _pieceConfig.RainbowId) {
					otherMatchableId = _pieceConfig.GetRandomBasicPieceId();
				} else {
					otherMatchableId = triggerPiece.matchableId;
				}
			}

			int pieceLineId = -1;
			int pieceColumnId = -1;
			int pieceAreaId = -1;
			// The Rainbow combo has no colour, so no special ids are looked up and none are
			// created.
			if (combo != DestroyMethod.Rainbow) {
				pieceLineId = _pieceConfig.GetSpecialPieceId(otherMatchableId, DestroyMethod.Line);
				pieceColumnId = _pieceConfig.GetSpecialPieceId(otherMatchableId, DestroyMethod.Collumn);
				pieceAreaId = _pieceConfig.GetSpecialPieceId(otherMatchableId, DestroyMethod.Area);
			}

			for (int x = 0; x < LogicalBoard.cols; x++) {
				for (int y = 0; y < LogicalBoard.rows; y++) {
					
					int pieceId = _logicalBoard.GetPieceIdAtPosition(x, y);
					
					if (pieceId != -1) {

						PieceConfigEntry pieceInfo = _pieceConfig.knownPieces[pieceId];
						int id = pieceInfo.matchableId;

						// The Rainbow combo matches every colour.
						if (id == otherMatchableId || combo == DestroyMethod.Rainbow) {
							if (!pieceInfo.matchable && !pieceInfo.swappable) {
								continue;
							}

							int topPieceId = _logicalBoard.GetPieceIdAtPosition(x, y, 0);
							
							// Special pieces and covered pieces keep their type. Only uncovered
							// plain targets are converted.
							if (!pieceInfo.special && topPieceId == -1) {
								switch (combo) {
									case DestroyMethod.Line:
									case DestroyMethod.Collumn:
										// Random.value lies in [0,1], and above 0.5 the column
										// variant is chosen, giving roughly even odds.
										pieceId = Random.value > 0.5f ? pieceColumnId : pieceLineId;
										_logicalBoard.SetPiece(x, y, 1, pieceId);
										break;
									
									case DestroyMethod.Area:
										pieceId = pieceAreaId;
										_logicalBoard.SetPiece(x, y, 1, pieceId);
										break;
									
									case DestroyMethod.Rainbow:
										break;
								}
							}
							

							
							DestroyedPiece currentPiece = GetPieceToDestroy(x, y, triggerPiece.layer, triggerPiece.delay, triggerPiece);
							
							//Ignore if already in the list
							if (_piecesToDestroy.Contains(currentPiece)) {
								continue;
							}

							// A covered indestructible target still counts, because its cover is
							// destroyed. Each counted target adds one bolt step, so the third
							// target gets its base delay plus 3 × DELAY_BETWEEN_RAINBOW_BOLTS. No
							// distance is added, because the trigger now carries RainbowId.
							if (_pieceConfig.knownPieces[currentPiece.piece.id].destructible || topPieceId != -1) {

								damageDelay += Match3Constants.DELAY_BETWEEN_RAINBOW_BOLTS;

								currentPiece.delay += damageDelay;

								tmpBuffer.Add(currentPiece);
							}
						}
					} else {
						// With the Rainbow combo, empty cells still damage their lower layer.
						if (combo == DestroyMethod.Rainbow) {
							DestroyLayerBelow(x, y, triggerPiece.delay);
						}
					}
				}
			}
			
			//RAINBOW ACTIVATES AFTER DESTROYING ALL OTHER PIECES
			triggerPiece.delay += damageDelay + Match3Constants.DELAY_BEFORE_RAINBOW_DESTROY;
			
			// Queued only after the bolt delays are summed, so the rainbow disappears after its
			// last bolt.
			DefaultDestroy(triggerPiece, false);
			
			foreach (var currentPiece in tmpBuffer) {
				//communicate the delay to the pieces adjacencies
				currentPiece.triggerPiece = triggerPiece;
				currentPiece.rainbowDelay = triggerPiece.delay;

				DefaultDestroy(currentPiece, true);
				// Neighbours carrying CoconutId are not hit by this pass.
				CheckAndDestroyAdjacencies(currentPiece.piece.x, currentPiece.piece.y, triggerPiece.delay, _pieceConfig.CoconutId);
			}

			//START DESTROY METHOD OF ALL PIECES, AFTER THEY HAVE BEEN ADDED TO THE DESTROY LIST
			foreach (var currentPiece in tmpBuffer) {
				StartDestroyMethod(currentPiece);
			}
		}

		/// <summary>
		/// Builds a fresh DestroyedPiece from the board at that layer. An empty cell gives id -1,
		/// matchableId -1 and the Default method. With a trigger, the piece inherits the trigger's
		/// rainbowDelay and adds its Manhattan distance to the delay unless the trigger is a
		/// rainbow; for example, trigger (3,4) at delay 25 gives cell (6,4) delay 28.
		/// </summary>
		private DestroyedPiece GetPieceToDestroy(int x, int y, int layer, int delay = 0, DestroyedPiece trigger = null) {
			
			int id = _logicalBoard.GetPieceIdAtPosition(x, y, layer);
			
			int matchableId = -1;
			if (id != -1) {
				matchableId = _pieceConfig.knownPieces[id].matchableId;
			}
			
			Piece piece = new Piece(x, y, id);

			DestroyMethod destroyMethod = DestroyMethod.Default;
			if (id != -1) {
				destroyMethod = _pieceConfig.knownPieces[id].destroyMethod;
			}

			DestroyedPiece destroyedPiece = new DestroyedPiece(piece, layer, matchableId, delay, false, -1, -1);
			if (trigger != null) {
				destroyedPiece.triggerPiece = trigger;
				if (trigger.piece.id != _pieceConfig.RainbowId) {
					destroyedPiece.delay += GetPieceDistance(destroyedPiece.piece, trigger.piece);	
				}
				destroyedPiece.rainbowDelay = trigger.rainbowDelay;
			}
			
			destroyedPiece.destroyMethod = destroyMethod;
			return destroyedPiece;
		}

		/// <summary>
		/// A destructible piece that is not the rainbow runs its own method, so specials hit by a
		/// sweep fire too. Other cells, whether empty, indestructible or the rainbow, only damage
		/// their cover, or their lower layer when uncovered, at the trigger's later delay plus
		/// distance; for example, 25 plus distance 2 gives 27.
		/// </summary>
		private void SetPieceToDestroy(DestroyedPiece currentPiece, DestroyedPiece triggerPiece) {
			
			if (CanDestroy(currentPiece.piece.id) && currentPiece.piece.id != _pieceConfig.RainbowId) {
				
				//Ignore if already in the list
				if (_piecesToDestroy.Contains(currentPiece)) {
					return;
				}
				
				//Get the delay if the current piece is converted by the rainbow
				if (currentPiece.destroyMethod == DestroyMethod.Rainbow) {
					// A rainbow-type piece reached by a sweep takes the trigger's colour and fires
					// at the trigger's time, with no rainbow delay of its own.
					currentPiece.matchableId = triggerPiece.matchableId;
					currentPiece.delay = System.Math.Max(triggerPiece.delay, triggerPiece.rainbowDelay);
					currentPiece.rainbowDelay = 0;
				}

				StartDestroyMethod(currentPiece);
			} else {
				//Calculate the delay and set new DestroyedPiece
				int delay = System.Math.Max(triggerPiece.delay, triggerPiece.rainbowDelay) +
				            GetPieceDistance(currentPiece.piece, triggerPiece.piece);

				if (HasPieceAbove(currentPiece.piece.x, currentPiece.piece.y)) {
					DestroyLayerAbove(currentPiece.piece.x, currentPiece.piece.y, delay);
				} else {
					DestroyLayerBelow(currentPiece.piece.x, currentPiece.piece.y, delay);
				}
			}
		}

		/// <summary>
		/// Queues the configured replacement at the piece's cell and returns its id, or returns -1
		/// when the piece has none. The id must be valid, because knownPieces is indexed directly.
		/// </summary>
		private int SetPieceToReplace(DestroyedPiece destroyedPiece) {
			
			PieceConfigEntry pieceInfo = _pieceConfig.knownPieces[destroyedPiece.piece.id];
			
			//Add to instantiate if it has a piece to replace
			if (pieceInfo.replaceOnDestroy != -1) {
				
				Piece replacementPiece = new Piece(destroyedPiece.piece.x, destroyedPiece.piece.y, pieceInfo.replaceOnDestroy);
					
				if (!_piecesToInstantiate.Contains(replacementPiece)) {
					_piecesToInstantiate.Add(replacementPiece);
				}

				return pieceInfo.replaceOnDestroy;
			}

			return -1;
		}

		/// <summary>
		/// Applies all removals before any spawns, so a piece spawned into a cell cleared in the
		/// same call survives. The piece counters are updated for each entry.
		/// </summary>
		private void UpdateLogicalBoard() {

			for (var i = 0; i < _piecesToDestroy.Count; i++) {
				DestroyedPiece currentPiece = _piecesToDestroy[i];
				_logicalBoard.DecrementPieceCounter(currentPiece.piece.id);
				_logicalBoard.SetPiece(currentPiece.piece.x, currentPiece.piece.y, currentPiece.layer, -1);
			}
			
			for (var i = 0; i < _piecesToInstantiate.Count; i++) {
				Piece currentPiece = _piecesToInstantiate[i];
				// Spawns go to the layer their config names, not to the layer of what they
				// replace.
				int layer = _pieceConfig.knownPieces[currentPiece.id].layer;
				_logicalBoard.IncrementPieceCounter(currentPiece.id);
				_logicalBoard.SetPiece(currentPiece.x, currentPiece.y, layer, currentPiece.id);
			}
		}

		/// <summary>
		/// Returns early when the centre piece exists but cannot damage neighbours; an empty centre
		/// still can. Each in-bounds neighbour that is not empty, is not ignoreId and is
		/// adjacentDestructible is destroyed on its own layer at the given delay, with no distance
		/// added.
		/// </summary>
		private void CheckAndDestroyAdjacencies(int x, int y, int delay, int ignoreId = -1) {
			int pieceId = _logicalBoard.GetPieceIdAtPosition(x, y);
			
			//Early exit if there's a piece here that isn't configured to destroy adjacencies
			if (pieceId != -1 && !_pieceConfig.knownPieces[pieceId].canDestroyAdjacencies) {
				return;
			}

			for (var i = 0; i < adjacentDirections.Count; i++) {
				GridPosition direction = adjacentDirections[i];

				var dx = x + direction.x;
				var dy = y + direction.y;
				if (isOutOfBounds(dx, dy)) {
					continue;
				}

				var adjacentPieceId = _logicalBoard.GetPieceIdAtPosition(dx, dy);
				//Ignore if position is empty or is the ignored piece
				if (adjacentPieceId == -1 || adjacentPieceId == ignoreId) {
					continue;
				}
			
				PieceConfigEntry adjacentPieceInfo = _pieceConfig.knownPieces[adjacentPieceId];

				DestroyedPiece destroyedPiece = GetPieceToDestroy(dx, dy, adjacentPieceInfo.layer, delay);

				if (adjacentPieceInfo.adjacentDestructible) {
					DefaultDestroy(destroyedPiece, true);
				}
			}
		}
		
		/// <summary>
		/// Layer 0 holds covers.
		/// </summary>
		private bool HasPieceAbove(int x, int y) {
			int idAboveDestroyPos = _logicalBoard.GetPieceIdAtPosition(x, y, 0);
			return (idAboveDestroyPos != -1);
		}
		
		/// <summary>
		/// Layer 2 lies beneath the piece.
		/// </summary>
		private bool HasPieceBelow(int x, int y) {
			int idBelowDestroyPos = _logicalBoard.GetPieceIdAtPosition(x, y, 2);
			return (idBelowDestroyPos != -1);
		}

		/// <summary>
		/// Uses the board's static dimensions, so negative offsets from the sweeps are filtered
		/// here.
		/// </summary>
		private bool isOutOfBounds(int x, int y) {
			return x < 0 || x >= LogicalBoard.cols || y < 0 || y >= LogicalBoard.rows;
		}

		/// <summary>
		/// Manhattan distance, used as the per-cell delay step; for example, (1,1) to (3,2) is 3.
		/// </summary>
		private int GetPieceDistance(Piece p1, Piece p2) {
			return Mathf.Abs(p1.x-p2.x) + Mathf.Abs(p1.y-p2.y);
		}

		private int GetPieceDistance(int x1, int y1, int x2, int y2) {
			return Mathf.Abs(x1-x2) + Mathf.Abs(y1-y2);
		}
		
		/// <summary>
		/// The -1 check comes first, so knownPieces is never indexed with an empty id.
		/// </summary>
		private bool CanDestroy(int pieceId) {
			return pieceId != -1 && _pieceConfig.knownPieces[pieceId].destructible;
		}


	}
}
