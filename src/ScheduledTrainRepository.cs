/*
 * Keeps every scheduled train in a dictionary keyed by reporting number, so references elsewhere
 * can resolve trains by name. SetTrains adds with Dictionary.Add and throws on a duplicate, while
 * AddTrain logs a warning and keeps the stored train. Saving writes a full copy of each train;
 * loading clears the repository, rebuilds and adds all trains, then runs a second pass that
 * resolves conversion links, which may point at trains rebuilt later in the first pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game
{
    public class ScheduledTrainRepository
    {
        private readonly Dictionary<string, ScheduledTrain> trains = new Dictionary<string, ScheduledTrain>();

        public void SetTrains(IEnumerable<ScheduledTrain> scheduledTrains)
        {
            foreach (ScheduledTrain scheduledTrain in scheduledTrains)
            {
                Debug.Log ("Adding train: " + scheduledTrain.ReportingNumber);
                trains.Add (scheduledTrain.ReportingNumber, scheduledTrain);
            }
        }

        /// <summary>
        /// Throws ArgumentException rather than returning null for an unknown name.
        /// </summary>
        public ScheduledTrain GetTrainByName (string trainName)
        {
            if (!trains.ContainsKey (trainName))
            {
                throw new ArgumentException("Train: " + trainName + " not found in ScheduledTrainRepository.");
            }
            return trains [trainName];
        }

        /// <summary>
        /// A duplicate is skipped with a warning; the stored train is kept, not replaced.
        /// </summary>
        public void AddTrain (ScheduledTrain scheduledTrain)
        {
            if (trains.ContainsKey (scheduledTrain.ReportingNumber))
            {
                Debug.LogWarning ("Train " + scheduledTrain.ReportingNumber + " arelady in the repository.");
                return;
            }
            trains.Add (scheduledTrain.ReportingNumber, scheduledTrain);
        }

        public void Clear ()
        {
            trains.Clear ();
        }

        [Serializable]
        private class SavedScheduledTrainFull
        {
            private readonly string reportingNumber;
            private readonly float maxSpeed;
            private readonly List<StationVisit.SavedStationVisit> visits;

            private readonly string origin;
            private readonly string destination;

            private readonly List<Vehicle.SavedVehicle> vehicles;

            private readonly ScheduledTrain.SavedScheduledTrainReference convertsTo;
            private readonly ScheduledTrain.SavedScheduledTrainReference convertsFrom;

            private readonly bool prototype;
            private readonly Contract.Contract.SavedContract contract;

            public SavedScheduledTrainFull(ScheduledTrain scheduledTrain)
            {
                reportingNumber = scheduledTrain.ReportingNumber;
                maxSpeed = scheduledTrain.MaxSpeed;
                visits = scheduledTrain.Visits.Select (visit => new StationVisit.SavedStationVisit (visit)).ToList ();
                origin = scheduledTrain.Origin;
                destination = scheduledTrain.Destination;
                vehicles = scheduledTrain.Vehicles.Select (vehicle => new Vehicle.SavedVehicle (vehicle)).ToList ();
                if (scheduledTrain.ConvertsTo != null)
                {
                    convertsTo = new ScheduledTrain.SavedScheduledTrainReference(scheduledTrain.ConvertsTo);
                }
                if (scheduledTrain.ConvertsFrom != null)
                {
                    convertsFrom = new ScheduledTrain.SavedScheduledTrainReference(scheduledTrain.ConvertsFrom);
                }
                prototype = scheduledTrain.Prototype;
                if (scheduledTrain.Contract != null)
                {
                    contract = new Contract.Contract.SavedContract(scheduledTrain.Contract);
                }
            }

            /// <summary>
            /// Conversion references are not restored here but in LoadConversions, once every
            /// train is in the repository.
            /// </summary>
            public ScheduledTrain Load(TrainController trainController)
            {
                List<StationVisit> stationVisits = visits.Select (savedVisit => savedVisit.Load()).ToList ();
                List<Vehicle> vehicleList = vehicles.Select (savedVehicle => savedVehicle.Load()).ToList ();
                // Restoring a contract needs the TrainController; a train saved without one gets
                // null.
                Contract.Contract contractToSet = contract != null ? contract.Load(trainController) : null;
                ScheduledTrain scheduledTrain = new ScheduledTrain(reportingNumber, maxSpeed, stationVisits, vehicleList, prototype, contractToSet)
                           {
                               Origin = origin,
                               Destination = destination,
                               Contract = contractToSet
                           };
                return scheduledTrain;
            }

            /// <summary>
            /// Must run after every train has been added to the repository, since it looks up this
            /// train and its partners by name.
            /// </summary>
            public void LoadConversions()
            {
                ScheduledTrain scheduledTrain = GameController.ScheduledTrainRepository.GetTrainByName (reportingNumber);
                scheduledTrain.ConvertsTo = convertsTo != null ? convertsTo.Load () : null;
                scheduledTrain.ConvertsFrom = convertsFrom != null ? convertsFrom.Load () : null;
            }
        }

        [Serializable]
        public class SavedScheduledTrainRepository
        {
            private readonly List<SavedScheduledTrainFull> savedTrains;

            public SavedScheduledTrainRepository(ScheduledTrainRepository scheduledTrainRepository)
            {
                savedTrains = scheduledTrainRepository.trains.Values.Select(train => new SavedScheduledTrainFull(train)).ToList();
            }

            public void Load(ScheduledTrainRepository scheduledTrainRepository, TrainController trainController)
            {
                // Clearing first matters because SetTrains throws on any reporting number already
                // present.
                scheduledTrainRepository.Clear();
                scheduledTrainRepository.SetTrains(savedTrains.Select(train => train.Load(trainController)).ToList());
                // Second pass, once every train is in the repository, so a conversion partner is
                // found wherever it sits in the saved list.
                savedTrains.ForEach(train => train.LoadConversions());
            }
        }
    }
}
