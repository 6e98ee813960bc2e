/*
 * Reads source, volume, target and policy data from the HTTP API at ReceiveDataUrl. GetSourcesInfo
 * fetches the list of source IDs, then every source in parallel, then the volume list. For each
 * source it sets the drive letter by matching the volume GUID and fetches its targets one by one.
 * Failures are logged and returned as empty lists or null instead of being thrown.
 */
using System.Net.Http.Json;
using MonitoringService.Models;
using Microsoft.Extensions.Configuration;
using MonitoringService.Services.Contracts;
using Common.Entities;

namespace MonitoringService.Services;

public class SourceService : ISourceService
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<SourceService> _logger;
    private readonly IConfiguration _configuration;

    public SourceService(
        ILogger<SourceService> logger,
        IHttpClientFactory httpClientFactory,
        IConfiguration configuration)
    {
        _httpClient = httpClientFactory.CreateClient();
        _logger = logger;
        _configuration = configuration;
    }

    private async Task<List<string>> GetSourcesIds(CancellationToken stoppingToken)
    {
        try
        {
            // Paths are appended with no separator, so ReceiveDataUrl must end with a slash for
            // requests to reach routes such as sources.
            var url = _configuration["ReceiveDataUrl"] + "sources";
            var sourcesIds = await _httpClient.GetFromJsonAsync<List<string>>(url, stoppingToken);
            // A JSON null body yields an empty list, the same result as a failed request.
            return sourcesIds ?? new List<string>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return new List<string>();
        }
    }

    private async Task<List<VolumeInfo>> GetVolumeInfos(CancellationToken stoppingToken)
    {
        try
        {
            var url = _configuration["ReceiveDataUrl"] + "volumes";
            var volumeInfos = await _httpClient.GetFromJsonAsync<List<VolumeInfo>>(url, stoppingToken);
            return volumeInfos ?? new List<VolumeInfo>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return new List<VolumeInfo>();
        }
    }

    public async Task<List<SourceInfo>?> GetSourcesInfo(CancellationToken stoppingToken)
    {
        try
        {
            var sourcesIds = await GetSourcesIds(stoppingToken);
            // Select is lazy, so the per-source requests start only when Task.WhenAll enumerates
            // them, and then all run at once.
            var sourceInfosTasks = sourcesIds
                .Select(id => _httpClient.GetFromJsonAsync<SourceInfo?>(_configuration["ReceiveDataUrl"] + "sources/" + id, stoppingToken));
            // If any single source request fails, WhenAll throws, the outer catch runs, and the
            // whole result is an empty list.
            var result = await Task.WhenAll(sourceInfosTasks);
            var volumeInfos = await GetVolumeInfos(stoppingToken);
            List<SourceInfo> sourceInfos = new();
            // OfType drops sources whose body deserialized to null.
            foreach (var sourceInfo in result.OfType<SourceInfo>()) 
            {
                // Matching uses exact, case-sensitive GUID strings. With no match, DriveLetter
                // stays empty.
                var volume = volumeInfos.FirstOrDefault(v => v.Guid == sourceInfo.VolumeGuid);
                if(volume != null)
                {
                    sourceInfo.DriveLetter = volume.DriveLetter;
                }
                var targets = await _httpClient.GetFromJsonAsync<List<int>?>(_configuration["ReceiveDataUrl"] + "sources/" + sourceInfo.Id + "/targets", stoppingToken);
                var targetsIds = targets ?? new List<int>();
                foreach (var tId in targetsIds) 
                {
                    // Targets are fetched one after another. A null target is skipped, but a
                    // failed request aborts the whole call through the outer catch.
                    var target = await _httpClient.GetFromJsonAsync<TargetInfo?>($"{_configuration["ReceiveDataUrl"]}sources/{sourceInfo.Id}/targets/{tId}", stoppingToken);
                    if (target != null) 
                    {
                        sourceInfo.Targets.Add(target);
                    }
                }
                sourceInfos.Add(sourceInfo);
            }
            return sourceInfos;

        } catch(Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return new List<SourceInfo>();
        }
    }

    public async Task<double?> GetUsedSpaceUpperThreshold(CancellationToken stoppingToken)
    {
        try
        {
            var url = _configuration["ReceiveDataUrl"] + "config/policy";
            var reclaimSpaceInfo = await _httpClient.GetFromJsonAsync<ReclaimSpaceInfo?>(url, stoppingToken);
            // The unhyphenated key wins. If "reclaimspace" holds 80 and "reclaim-space" holds 70,
            // the result is 80. When the newer key or its threshold is missing, the older value is
            // used, and the result is null when both are absent.
            return reclaimSpaceInfo?.ReclaimSpaceNew?.UsedSpaceUpperThreshold ?? reclaimSpaceInfo?.ReclaimSpaceOld?.UsedSpaceUpperThreshold;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return null;
        }
    }
}
