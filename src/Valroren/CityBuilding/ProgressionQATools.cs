/*
 * Button hook that forwards to StageDebugTools to build a CSV from the progression stage configs.
 */
using UnityEngine;
using Match3;

namespace Valroren.CityBuilding
{
	public class ProgressionQATool : MonoBehaviour 
	{
		public void GenerateCSVFromProgressionStageConfigs()
		{
			StageDebugTools.GenerateCSVFromProgressionStageConfigs();
		}
	}
}
