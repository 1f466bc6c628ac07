/*
 * Wraps the in-app purchase package behind a static facade: the first instance becomes the
 * singleton, Start subscribes to the package's callbacks, and a static call to
 * HandleServicesAvailable starts initialization. A successful ready callback sets MecoInitDone and
 * raises readyEvent, while a failed one schedules another attempt after 60 seconds. Purchases,
 * pause and resume are passed to the package, and its product and transaction callbacks are raised
 * again as static events.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using UnityEngine;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Payments.IAP;

public partial class zmeco : MonoBehaviour
{
	/// <summary>
	/// Only the first zmeco to wake sets this, and later instances leave it unchanged; the static
	/// methods and PurchasableItems reach the package through it.
	/// </summary>
	public static zmeco instance;
	private IInAppPurchase InAppPurchases;
	private Coroutines coroutines;

	public static event System.Action readyEvent;

	public static event Action<ReadOnlyCollection<PurchasableItem>> queryInventorySucceededEvent;

	public static event Action<string> queryInventoryFailedEvent;

	public static event Action<Transaction> purchaseSucceededEvent;

	public static event Action<Transaction> purchaseCanceledEvent;

	public static event Action<Transaction> purchaseFailedEvent;

	public static event Action<Transaction> purchaseWarningEvent;

	public static event Action<Transaction> purchasePendingApprovalEvent;

	/// <summary>
	/// Becomes true only after the package reports a successful ready status, and it gates
	/// PurchasableItems, StartPurchase and pause handling.
	/// </summary>
	public static bool MecoInitDone
	{
		get;
		private set;
	}

	public static ReadOnlyCollection<PurchasableItem> PurchasableItems
	{
		get
		{
			// Callers get null rather than the package's list while there is no instance or
			// initialization has not succeeded.
			if (!(instance != null) || !MecoInitDone)
			{
				return null;
			}
			return instance.InAppPurchases.PurchasableItems;
		}
	}

	private void Start()
	{
		// Both values come from zpackages statics, so zpackages must have built its packages
		// before this Start runs.
		coroutines = zpackages.Coroutines;
		InAppPurchases = zpackages.IAPPackage.InAppPurchase;
		InAppPurchases.OnReady += HandleOnReady;
		InAppPurchases.OnGetProducts += ReceivedStoreProducts;
		InAppPurchases.OnPurchaseCompleted += OnPurchaseCompleted;
		InAppPurchases.OnPurchaseFailed += OnPurchaseFailed;
		InAppPurchases.OnPurchaseCancelled += OnPurchaseCancelled;
		InAppPurchases.OnPurchaseWarning += OnPurchaseWarning;
		InAppPurchases.OnPurchasePendingApproval += OnPurchasePendingApproval;
	}

	/// <summary>
	/// Starts initialization on the shared coroutine runner; because it reads instance.coroutines,
	/// the instance must exist and its Start must already have run.
	/// </summary>
	public static void HandleServicesAvailable(object sender, EventArgs args)
	{
		instance.coroutines.Begin(instance.InAppPurchases.Initialize());
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	private void OnApplicationPause(bool bPause)
	{
		if (MecoInitDone && InAppPurchases != null)
		{
			if (bPause)
			{
				coroutines.Begin(InAppPurchases.OnPause());
			}
			else
			{
				coroutines.Begin(InAppPurchases.OnResume());
			}
		}
	}

	public static void StartPurchase(PurchasableItem oItem)
	{
		// Calls made before initialization are dropped without notice, and results arrive only
		// through the purchase events.
		if (!(instance == null) && MecoInitDone)
		{
			instance.coroutines.Begin(instance.InAppPurchases.Purchase(oItem));
		}
	}

	private void HandleOnReady(object sender, OnReadyEventArgs e)
	{
		if (e.Status == InAppPurchaseStatus.Success)
		{
			MecoInitDone = true;
			if (readyEvent != null)
			{
				readyEvent();
			}
		}
		else
		{
			// Any status other than success waits 60 seconds and then runs Initialize again
			// through InitializeWithDelay.
			coroutines.Begin(InitializeWithDelay(60));
		}
	}

	/// <summary>
	/// Unlike StartPurchase, this method and QueryInventory check only that an instance exists, not
	/// MecoInitDone.
	/// </summary>
	public static void FinishPurchase(Transaction oTransaction)
	{
		if (!(instance == null))
		{
			instance.InAppPurchases.FinishTransaction(oTransaction);
		}
	}

	public static bool IsBillingSupported()
	{
		if (instance == null)
		{
			return false;
		}
		return instance.InAppPurchases.IsBillingSupported();
	}

	/// <summary>
	/// Each of these handlers takes the transaction out of the arguments and raises it on the
	/// matching static event; with no subscribers, the callback is ignored.
	/// </summary>
	private void OnPurchaseCompleted(object sender, TransactionEventArgs e)
	{
		Transaction transaction = e.Transaction;
		if (purchaseSucceededEvent != null)
		{
			purchaseSucceededEvent(transaction);
		}
	}

	private void OnPurchaseFailed(object sender, TransactionEventArgs e)
	{
		Transaction transaction = e.Transaction;
		if (purchaseFailedEvent != null)
		{
			purchaseFailedEvent(transaction);
		}
	}

	private void OnPurchaseCancelled(object sender, TransactionEventArgs e)
	{
		Transaction transaction = e.Transaction;
		if (purchaseCanceledEvent != null)
		{
			purchaseCanceledEvent(transaction);
		}
	}

	private void OnPurchaseWarning(object sender, TransactionEventArgs e)
	{
		Transaction transaction = e.Transaction;
		if (purchaseWarningEvent != null)
		{
			purchaseWarningEvent(transaction);
		}
	}

	private void OnPurchasePendingApproval(object sender, TransactionEventArgs e)
	{
		Transaction transaction = e.Transaction;
		if (purchasePendingApprovalEvent != null)
		{
			purchasePendingApprovalEvent(transaction);
		}
	}

	public static void QueryInventory()
	{
		if (!(instance == null))
		{
			instance.coroutines.Begin(instance.InAppPurchases.GetProducts());
		}
	}

	/// <summary>
	/// The delay is in seconds, and a fresh Initialize enumerator is yielded to the runner after
	/// the wait.
	/// </summary>
	private IEnumerator InitializeWithDelay(int delay)
	{
		yield return new WaitForSeconds(delay);
		yield return InAppPurchases.Initialize();
	}

	private static void LogPurchaseGoods()
	{
	}

	private static void LogUsageGoods()
	{
	}

	/// <summary>
	/// On success, subscribers receive the product list; otherwise they receive the status enum's
	/// name as text.
	/// </summary>
	private void ReceivedStoreProducts(object sender, GetProductsEventArgs e)
	{
		if (e.Status == InAppPurchaseStatus.Success)
		{
			if (queryInventorySucceededEvent != null)
			{
				queryInventorySucceededEvent(e.PurchasableItems);
			}
		}
		else
		{
			string obj = e.Status.ToString();
			if (queryInventoryFailedEvent != null)
			{
				queryInventoryFailedEvent(obj);
			}
		}
	}
}
