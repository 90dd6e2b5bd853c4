/*
 * Replacement for the native RaceXDS drift-scoring library, which is not part of this project and
 * can't be had. It exports the functions that src/PelvaLix/Points/NativeAPI.cs declares, with
 * the argument layout its DllImports marshal, and does the plain work their names and fields tell:
 * it finds the current sector along the spawn's front axis, follows the drift angle's sign, counts
 * side changes and adds up each sector's capped score and times.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DRIFT_ANGLE_THRESHOLD 0.05f

typedef struct { float x, y, z; } Vec3;
typedef void (*LogCallback)(const char *text);

enum { DriftPlus2MinusTransfer, DriftMinus2PlusTransfer, DriftMinusKeep, DriftPlusKeep, DriftNo };

#pragma pack(push, 4)
typedef struct
{
    int drift_show_info;
    int drift_show_ang;
    float driftang;
    float driftangAbs;
    float driftvel;
    float driftang_tar;
    float sm_ang;
    int drift_state;
    int num_drift_sectors;
    float drift_transfer_time;
    float drift_transfer_time_last;
    float drift_init_time;
    float drift_init_max_spd;
    float drift_prev_max_ang;
    float drift_cur_scores;
    int drift_cur_sector;
    unsigned char drift_cur_sector_blank;
    float drift_cur_sector_scFactor;
    float correction_angle;
    float correction_factor;
    float last_transfer_syncfactor;
    float last_init_syncfactor;
} sRaceXDS_Output;

typedef struct
{
    Vec3 p1;
    Vec3 p2;
    unsigned char isblank;
    int sideChangeCount;
    float sideChangeFactor;
    float max_scores;
    float mid_score;
    float mid_score_time;
    float total_time;
} sRaceXDS_DriftSector;
#pragma pack(pop)

typedef struct
{
    LogCallback log;
    Vec3 right, front, top;
    Vec3 spawn_position, spawn_front;
    sRaceXDS_DriftSector *sectors;
    int num_sectors;
    float car_drift_velocity, car_drift_angle, car_points_factor;
    Vec3 car_front_point;
    float leader_drift_angle;
    Vec3 leader_front_point;
    /* Run state, cleared by Reset. */
    int cur_sector;
    int drift_state;
    int last_drift_sign;
} RaceXDS;

static float dot(Vec3 a, Vec3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static Vec3 sub(Vec3 a, Vec3 b) { Vec3 r = { a.x - b.x, a.y - b.y, a.z - b.z }; return r; }

/* Distance of a point from the spawn point along the spawn's front axis. */
static float along_front(const RaceXDS *x, Vec3 p)
{
    float len = sqrtf(dot(x->spawn_front, x->spawn_front));
    return len > 0.0f ? dot(sub(p, x->spawn_position), x->spawn_front) / len : 0.0f;
}

static void write_log(RaceXDS *x, const char *text)
{
    if (x->log) x->log(text);
}

const char *GetXDSVersion(void) { return "RaceXDS replacement 1.0"; }

RaceXDS *GetRaceXDS(void)
{
    RaceXDS *x = calloc(1, sizeof(RaceXDS));
    x->spawn_front.z = 1.0f;
    x->cur_sector = -1;
    x->drift_state = DriftNo;
    return x;
}

void RaceXDS_SetLogCallback(RaceXDS *x, LogCallback callback) { x->log = callback; }

void RaceXDS_Reset(RaceXDS *x)
{
    for (int i = 0; i < x->num_sectors; i++)
    {
        sRaceXDS_DriftSector *s = &x->sectors[i];
        s->sideChangeCount = 0;
        s->mid_score = s->mid_score_time = s->total_time = 0.0f;
    }
    x->cur_sector = -1;
    x->drift_state = DriftNo;
    x->last_drift_sign = 0;
}

void RaceXDS_WriteDriftSector(RaceXDS *x, int nsec, Vec3 *p1, Vec3 *p2, int isblank, float sideChangeFactor, float max_scores)
{
    if (nsec < 0) return;
    if (nsec >= x->num_sectors)
    {
        x->sectors = realloc(x->sectors, (size_t)(nsec + 1) * sizeof(sRaceXDS_DriftSector));
        memset(&x->sectors[x->num_sectors], 0, (size_t)(nsec + 1 - x->num_sectors) * sizeof(sRaceXDS_DriftSector));
        x->num_sectors = nsec + 1;
    }
    sRaceXDS_DriftSector *s = &x->sectors[nsec];
    s->p1 = *p1;
    s->p2 = *p2;
    s->isblank = isblank != 0;
    s->sideChangeFactor = sideChangeFactor;
    s->max_scores = max_scores;
}

void RaceXDS_SetCarParams(RaceXDS *x, float driftvel, float driftang, float externalPointsFactor, Vec3 *front_point)
{
    x->car_drift_velocity = driftvel;
    x->car_drift_angle = driftang;
    x->car_points_factor = externalPointsFactor;
    x->car_front_point = *front_point;
}

void RaceXDS_SetLeaderParams(RaceXDS *x, float driftang, Vec3 *front_point)
{
    x->leader_drift_angle = driftang;
    x->leader_front_point = *front_point;
}

void RaceXDS_SetCoordSys(RaceXDS *x, Vec3 *right, Vec3 *front, Vec3 *top)
{
    x->right = *right;
    x->front = *front;
    x->top = *top;
}

void RaceXDS_SetSpawnPoint(RaceXDS *x, Vec3 *position, Vec3 *front)
{
    x->spawn_position = *position;
    x->spawn_front = *front;
}

void RaceXDS_Update(RaceXDS *x, float dt)
{
    /* The current sector is the last one whose line the car's front point has passed. */
    float car = along_front(x, x->car_front_point);
    int sector = -1;
    for (int i = 0; i < x->num_sectors; i++)
    {
        Vec3 mid = { (x->sectors[i].p1.x + x->sectors[i].p2.x) * 0.5f, (x->sectors[i].p1.y + x->sectors[i].p2.y) * 0.5f,
                     (x->sectors[i].p1.z + x->sectors[i].p2.z) * 0.5f };
        if (car >= along_front(x, mid)) sector = i;
    }
    if (sector != x->cur_sector && sector >= 0)
    {
        char text[64];
        snprintf(text, sizeof text, "sector %d entered", sector);
        write_log(x, text);
    }
    x->cur_sector = sector;

    /* The drift state follows the sign of the angle; a flip of sign is a transfer. */
    float angle = x->car_drift_angle;
    int sign = angle > DRIFT_ANGLE_THRESHOLD ? 1 : angle < -DRIFT_ANGLE_THRESHOLD ? -1 : 0;
    int transfer = sign != 0 && sign == -x->last_drift_sign;
    if (sign == 0)
        x->drift_state = DriftNo;
    else if (transfer)
        x->drift_state = sign > 0 ? DriftMinus2PlusTransfer : DriftPlus2MinusTransfer;
    else
        x->drift_state = sign > 0 ? DriftPlusKeep : DriftMinusKeep;
    if (sign != 0) x->last_drift_sign = sign;

    if (sector < 0) return;
    sRaceXDS_DriftSector *s = &x->sectors[sector];
    if (transfer) s->sideChangeCount++;
    s->total_time += dt;

    float gain = x->car_drift_velocity * fabsf(angle) * dt * x->car_points_factor;
    if (!s->isblank && gain > 0.0f && s->mid_score < s->max_scores)
    {
        s->mid_score = fminf(s->mid_score + gain, s->max_scores);
        s->mid_score_time += dt;
    }
}

int RaceXDS_GetCurSector(RaceXDS *x) { return x->cur_sector; }

void RaceXDS_GetOutput(RaceXDS *x, sRaceXDS_Output *out)
{
    memset(out, 0, sizeof *out);
    out->driftang = x->car_drift_angle;
    out->driftangAbs = fabsf(x->car_drift_angle);
    out->driftvel = x->car_drift_velocity;
    out->drift_state = x->drift_state;
    out->num_drift_sectors = x->num_sectors;
    out->drift_cur_sector = x->cur_sector;
    for (int i = 0; i < x->num_sectors; i++) out->drift_cur_scores += x->sectors[i].mid_score;
    if (x->cur_sector >= 0)
    {
        out->drift_cur_sector_blank = x->sectors[x->cur_sector].isblank;
        out->drift_cur_sector_scFactor = x->sectors[x->cur_sector].sideChangeFactor;
    }
}

void RaceXDS_GetOutputDriftSector(RaceXDS *x, int ns, sRaceXDS_DriftSector *out)
{
    if (ns >= 0 && ns < x->num_sectors) *out = x->sectors[ns];
    else memset(out, 0, sizeof *out);
}
