/*
 * Combines order-line rules read from the repository with per-rule settings stored as a JSON list
 * in the application settings. Reading maps repository records to models, then overlays the saved
 * Include, SortOrder and both estimated times for each rule whose ID has a saved entry. Saving
 * pushes each sort order to the repository, then writes the whole list back as JSON.
 */
using Microsoft.Extensions.Logging;
using DraleRel.Models.Mappers;
using DraleRel.Models.OrderlineRules;
using DraleRel.Repositories.Orders;
using System.Text.Json;

namespace DraleRel.Services.Orders
{
    public class OrderlineRuleService
    {
        private readonly OrderlineRuleRepository _repository;
        private readonly ILogger<OrderlineRuleService> _logger;


        public OrderlineRuleService(OrderlineRuleRepository repository, ILogger<OrderlineRuleService> logger)
        {
            _repository = repository;
            _logger = logger;
        }
        /// <summary>
        /// Saved values override repository values; a rule with no saved entry keeps what the
        /// mapper gave it. The result is ordered by ID, not by SortOrder.
        /// </summary>
        public List<OrderlineRuleModel> GetOrderlineRules()
        {
            var loadedRules = _repository.GetOrderlineRules().Select(OrderlineRuleMapper.MapToModel).ToList();
            var savedRules = LoadSavedRules();

            foreach (var rule in loadedRules)
            {
                // If the JSON holds two entries with the same ID, the first one wins.
                var matchingSaved = savedRules.FirstOrDefault(x => x.ID == rule.ID);
                if (matchingSaved != null)
                {
                    rule.Include = matchingSaved.Include;
                    rule.SortOrder = matchingSaved.SortOrder;
                    rule.KitchenEstimatedTime = matchingSaved.KitchenTime;
                    rule.WaiterEstimatedTime = matchingSaved.WaiterTime;
                }
            }

            return [.. loadedRules.OrderBy(x => x.ID)];
        }

        /// <summary>
        /// Returns an empty list when nothing is stored, when the JSON is the literal null, or when
        /// parsing fails, so a damaged setting drops the overrides instead of breaking loading.
        /// </summary>
        private List<OrderlineRuleSettingsModel> LoadSavedRules()
        {
            var json = Properties.Settings.Default.OrderlineRuleSettings;
            if (string.IsNullOrWhiteSpace(json))
                return [];

            try
            {
                return JsonSerializer.Deserialize<List<OrderlineRuleSettingsModel>>(json) ?? [];
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load saved OrderlineRuleSettings");
                return [];
            }
        }


        public void SaveOrderlineRules(List<OrderlineRuleModel> rules)
        {
            var settings = rules.Select(r => new OrderlineRuleSettingsModel
            {
                ID = r.ID,
                Include = r.Include,
                SortOrder = r.SortOrder,
                KitchenTime = r.KitchenEstimatedTime,
                WaiterTime = r.WaiterEstimatedTime
            }).ToList();

            foreach (var setting in settings)
            {
                // Catching here lets the remaining rules and the JSON save go ahead after one
                // repository failure.
                try
                {
                    UpdateSortOrder(setting.ID, setting.SortOrder);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Could not update sort order for rule ID: {setting.ID}");
                }
            }

            var json = JsonSerializer.Serialize(settings);
            Properties.Settings.Default.OrderlineRuleSettings = json;
            Properties.Settings.Default.Save();
        }
        public void UpdateSortOrder(int ruleId, int sortOrder)
        {
            try
            {
                _repository.UpdateSortOrder(ruleId, sortOrder);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Failed to update sort order for orderlineruleID: {ruleId}");
                // Rethrows so the caller sees the failure; inside SaveOrderlineRules the error is
                // logged a second time.
                throw;
            }
        }
    }
}
