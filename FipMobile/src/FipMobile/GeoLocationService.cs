/*
 * Polls the device position in the background and writes each meaningful change into the stored
 * identification and into the new test info. Start first runs a one-shot location request on the
 * main thread through BeginStart, then starts a long-running loop that asks for a location every
 * 20 seconds. The loop ends when Stop cancels the shared token source. The token source, the last
 * reported location and the in-progress flag are shared by these methods, and Start and Stop both
 * check the token source so they do not act twice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;
using FipMobile.Services.GeoLocation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = Xamarin.Essentials.Location;

namespace FipMobile
{
    class GeoLocationService
    {
        /// <summary>
        /// Pause between polls. The wait is on the token's handle, so Stop ends it early.
        /// </summary>
        private const int GeolocatorRefreshTimeInMs = 20000;
        private const int GeolocatorPositionChangePrecisionInMeter = 10;
        /// <summary>
        /// A new fix replaces the stored one only when it is more than 0.01 km (10 m) away. A move
        /// of 8 m is ignored, while a move of 15 m is reported.
        /// </summary>
        private const double GeolocatorPositionChangePrecisionInKilometer = 0.01;

        private readonly IIdentificationRepository _identificationRepository;
        private readonly TestsSubject _testsSubject;
        private CancellationTokenSource _cancellationTokenSource;
        private Location _location;
        /// <summary>
        /// True while the BeginStart request is in flight, and Stop does nothing during that time.
        /// </summary>
        private bool isStartFinished = false;
        private Task updateTask = null;

        public GeoLocationService(IIdentificationRepository identificationRepository, TestsSubject testsSubject)
        {
            _identificationRepository = identificationRepository;
            _testsSubject = testsSubject;
        }

        /// <summary>
        /// Runs one location request with a 2-second timeout on the main thread and discards the
        /// location it returns. The returned task completes with true if the request finishes
        /// without throwing, and with false (after logging the message) if it throws. The flag is
        /// set for the duration and cleared in finally.
        /// </summary>
        public Task<bool> BeginStart()
        {
            var tcs = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var request = new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(2));
                    isStartFinished = true;
                    await Geolocation.GetLocationAsync(request);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetResult(false);
                    Log.LogError(this, ex.Message);
                }
                finally
                {
                    isStartFinished = false;
                }
            });


            return tcs.Task;
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers. It proceeds only when no token
        /// source exists yet. On iOS a failed probe returns early but leaves the token source set,
        /// so later Start calls return at once until Stop clears it. On other platforms polling
        /// starts even when the probe failed.
        /// </summary>
        public async void Start()
        {
            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                if (!await BeginStart() && Device.RuntimePlatform == Device.iOS)
                {
                    return;
                }

                // Stop clears the task, so a restart after Stop starts a new poll loop
                // with the new token source.
                if (updateTask != null)
                {
                    return;
                }

                // The task is created with the current token, so if that token is already
                // cancelled when Start is called, the task does not run.
                updateTask = new Task(UpdateTask, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning);
                updateTask.Start();
            }
        }

        /// <summary>
        /// Cancels the loop and clears the token source and the task, so the next Start creates
        /// fresh ones. Called while the BeginStart request is still pending, it does nothing and
        /// polling goes on.
        /// </summary>
        public void Stop()
        {
            if (_cancellationTokenSource != null && isStartFinished == false)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource = null;
                updateTask = null;
            }
        }

        /// <summary>
        /// Reads the token once at entry, so the loop keeps that token even after Stop clears the
        /// field. Each round requests a location with a 10-second timeout. Exceptions from one
        /// request are logged and the loop continues, so only cancellation or an error outside the
        /// inner handlers ends it.
        /// </summary>
        private async void UpdateTask()
        {
            var cancelToken = _cancellationTokenSource.Token;
            var request = new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(10));

            Log.LogDebug(this, "UpdateTask started.");

            try
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        var location = await Geolocation.GetLocationAsync(request, cancelToken);
                        if (location != null)
                        {
                            // The first fix is always reported; later fixes are reported only when
                            // they are past the 10 m threshold.
                            if (_location == null || Location.CalculateDistance(_location, location, DistanceUnits.Kilometers) > GeolocatorPositionChangePrecisionInKilometer)
                            {
                                _location = location;
                                ChangeGeolocation(_location.ToGeoLocationModel());
                            }
                        }
                        else
                        {
                            // A lost fix is reported once: the stored location is cleared and the
                            // converted null value is passed on. Further null results change
                            // nothing until a fix comes back.
                            if (_location != null)
                            {
                                _location = null;
                                ChangeGeolocation(_location.ToGeoLocationModel());
                            }
                        }
                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        // Handle not supported on device exception
                        Log.LogError(this, fnsEx.Message);
                    }
                    catch (PermissionException pEx)
                    {
                        // Handle permission exception
                        Log.LogError(this, pEx.Message);
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                        // Handle not enabled on device exception
                        Log.LogError(this, fneEx.Message);
                    }
                    catch (Exception ex)
                    {
                        // Unable to get location
                        Log.LogError(this, ex.Message);
                    }

                    // Blocks for 20 seconds or until cancellation signals the token's handle,
                    // whichever comes first.
                    cancelToken.WaitHandle.WaitOne(GeolocatorRefreshTimeInMs);
                }
            }
            catch (Exception ex)
            {
                // Anything that escapes the per-request handlers ends the loop after being logged.
                Log.LogException(this, ex);
            }
            Log.LogDebug(this, "UpdateTask stopped.");
        }

        /// <summary>
        /// Stores the same model on the identification, commits it, then copies it to the new test
        /// info, in that order.
        /// </summary>
        private void ChangeGeolocation(Ralsanex.Fip.Models.GeoLocation.GeoLocationModel geoLocation)
        {
            _identificationRepository.Identification.Geolocation = geoLocation;
            _identificationRepository.Identification.CommitChanges();
            _testsSubject.NewTestInfo.SetGeolocation(geoLocation);
        }
    }
}
