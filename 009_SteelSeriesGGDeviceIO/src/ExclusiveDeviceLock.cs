/*
 * Holds a device's exclusive write lock for the lifetime of the object: the constructor takes the
 * write lock on the device's ExclusiveOperationLock within the timeout or throws TimeoutException,
 * and Dispose releases it, so the object is meant to wrap exclusive device work in a using block.
 */
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO
{
	internal sealed class ExclusiveDeviceLock : IExclusiveDeviceLock
	{
		private bool _disposedValue;
		private IHidInfo? _device { get; set; }

		internal ExclusiveDeviceLock(IHidInfo device, int timeoutMs)
		{
			_device = device;

			if (!_device.ExclusiveOperationLock.TryEnterWriteLock(timeoutMs))
			{
				throw new TimeoutException($"Could not acquire write lock for device {_device!.GetDeviceInfo().UniqueId} in {timeoutMs} ms");
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					if (_device != null)
					{
						// The lock is released only if it reports the write lock held, and
						// clearing _device and setting the disposed flag make a second Dispose do
						// nothing.
						if (_device!.ExclusiveOperationLock.IsWriteLockHeld)
						{
							_device!.ExclusiveOperationLock.ExitWriteLock();
						}

						_device = null;
					}
				}

				_disposedValue = true;
			}
		}
	}
}
