/*
 * Reports data-collection events to ProductClient and tells the Transface side where register and
 * buy ordering should appear. CollectData routes each call by its type to one of three
 * ProductClient methods. The two place values start as Normal, change only through the properties,
 * and are returned as they are by the two query methods.
 */
using MobileTrans.UI;

using Syromex.CBS;

namespace MobileTrans
{
	public class MobileTransDataCollect:TransfaceDataCollectDelegate
	{
		private FunctionOrderFrontPlace registerPlace;
		private FunctionOrderFrontPlace buyPlace;
		
		public MobileTransDataCollect ()
		{
			// Both places stay Normal until a caller assigns the properties.
			registerPlace = FunctionOrderFrontPlace.Normal;
			buyPlace = FunctionOrderFrontPlace.Normal;
		}
		
		public FunctionOrderFrontPlace RegisterPlace {
			get { return registerPlace;} 
			set {
				if (value != registerPlace) {
					registerPlace = value;
				}
			}
		}
		
		public FunctionOrderFrontPlace BuyPlace {
			get { return buyPlace;} 
			set {
				if (value != buyPlace) {
					buyPlace = value;
				}
			}
		}
		
		#region TransfaceDataCollectProtocol implementation
		public override void CollectData (string target, string key, DataCollectType type)
		{
			switch (type) {
			case DataCollectType.Common:
				ProductClient.CommIncreaseDataCollect (target, key);
				break;
			case DataCollectType.Autocreate:
				ProductClient.AutoCreatedIncreaseDataCollect (target, key);
				break;
			case DataCollectType.Custom:
				ProductClient.CustomStringDataCollect (target, key);
				break;
			// Any other type is ignored, and nothing is recorded.
			default:
				break;
			}
		}

		public override FunctionOrderFrontPlace RegisterOrderFrontPlace ()
		{
			return registerPlace;
		}

		public override FunctionOrderFrontPlace BuyOrderFrontPlace ()
		{
			return buyPlace;
		}
		
		#endregion
	}
}
